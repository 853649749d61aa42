/*
 * Named random streams whose whole state is one seed. After each draw the generator reseeds itself
 * from its own next value, so saving the current seed and reloading it continues the same
 * sequence. RNGManager keys streams by name, creates a time-seeded stream on first use, and saves
 * and restores each seed through JSON.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

public class PersistentRNG {
    public int seed { get; private set; }
    private Random random;

    public PersistentRNG() {
        // Seconds since the Unix epoch, so streams created in the same second share a seed.
        seed = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        this.random = new Random(seed);
    }

    public PersistentRNG(int startSeed) {
        seed = startSeed;
        this.random = new Random(seed);
    }

    public int GetRandomInt(int min, int max) {
        // The result is in [min, max), because Next excludes its upper bound.
        int ret = random.Next(min, max);
        seed = random.Next();
        random = new Random(seed);
        return ret;
    }


    public float GetRandomFloat(float min, float max) {
        // NextDouble is in [0, 1), so the result falls in [min, max).
        float percentage = (float)random.NextDouble();

        seed = random.Next();
        random = new Random(seed);
        return min + (max - min) * percentage;
    }
}

public class RNGManager {
    private Dictionary<string, PersistentRNG> rngs = new Dictionary<string, PersistentRNG>();

    public RNGManager() {
    }

    public RNGManager(JSONObject obj) {
        foreach(var data in obj) {
            // Seeds are saved as strings, read back as doubles and cast to int.
            rngs[data.Key] = new PersistentRNG((int)data.Value.AsDouble);
        }
    }

    public JSONObject AsJsonObject {
        get {
            var obj = new JSONObject();
            foreach (var item in rngs) {
                obj[item.Key] = item.Value.seed.ToString();
            }
            return obj;
        }
    }

    public int GetRandomInt(string rngName, int min, int max) {
        if (!rngs.ContainsKey(rngName)) {
            rngs[rngName] = new PersistentRNG();
        }

        return rngs[rngName].GetRandomInt(min, max);
    }


    public float GetRandomFloat(string rngName, float min, float max) {
        if (!rngs.ContainsKey(rngName)) {
            rngs[rngName] = new PersistentRNG();
        }

        return rngs[rngName].GetRandomFloat(min, max);
    }
}
