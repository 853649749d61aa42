/// <summary>
/// Pairs a board cell position with a depth; two nodes count as equal when their row and column
/// match, whatever their depths.
/// </summary>
public class BoardIndexNode : System.IEquatable<BoardIndexNode> {
  public BoardIndex index;
  public int depth;

  public BoardIndexNode(int r, int c, int _depth) {
    index = new BoardIndex(r, c);
    depth = _depth;
  }

  public bool Equals(BoardIndexNode other) {
    return index.Row == other.index.Row && index.Column == other.index.Column;
  }
}

/// <summary>
/// Row and column are readonly, so a position cannot change after construction.
/// </summary>
public class BoardIndex {
  public readonly int Row;
  public readonly int Column;

  public BoardIndex(int r, int c) {
    Row = r;
    Column = c;
  }
}
