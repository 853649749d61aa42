// Stand-in for Unity's UnityEngine.Physics: there is no physics here, so a ray hits nothing unless a caller has
// set Hits (a test standing in for a touch on the board).
namespace UnityEngine
{
    public static class Physics
    {
        public static RaycastHit[] Hits { get; set; } = new RaycastHit[0];

        /// <summary>
        /// Both ignore the ray; Unity casts it.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray) { return (RaycastHit[])Hits.Clone(); }
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = Hits.Length > 0 ? Hits[0] : default(RaycastHit);
            return Hits.Length > 0;
        }
    }
}
