/*
 * Holds the point and tile counts for the three-point sprinkle power, read from JSON with
 * defaults, and binds its steps before activation.
 */
using SimpleJSON;

public class ThreePointSprinklePower : ChampPower {
	private int points;
	private int tiles;

	public ThreePointSprinklePower() {

	}

	public int Points { get { return points; } }
	public int Tiles { get { return tiles; } }

	public override void ActivatePower (int powerNumber) {
		for (int i = 0; i < powerSteps.Count; i++) {
			powerSteps [i].InitStepWithPowerNumber (this, powerNumber);
		}
		base.ActivatePower (powerNumber);
	}

	public override void LoadInfo (JSONObject infoObj) {
		base.LoadInfo (infoObj);

		// A missing NumberOfPoints becomes -3 and a missing NumberOfTiles becomes 3, while values
		// that are present are cast to int as given.
		if (infoObj ["NumberOfPoints"] == null) {
			// set to default
			points = -3;
		} else {
			points = (int)infoObj ["NumberOfPoints"];
		}

		if (infoObj ["NumberOfTiles"] == null) {
			// set to default
			tiles = 3;
		} else {
			tiles = (int)infoObj ["NumberOfTiles"];
		}
	}
}
