/*
 * Builds effects from saved JSON by looking up the "Type" string in a static table of factory
 * methods, one for each effect class.
 */
using System;
using System.Collections.Generic;

using SimpleJSON;

public class EffectsManager {

    public EffectsManager() {
    }

    static Dictionary<string, Func<JSONObject, Effect>> constructors = null;

    public static Effect GetEffect(JSONObject obj) {
        // The table is filled on first use, so a new effect class must register its TypeCode and
        // Make here.
        if (constructors == null) {
            constructors = new Dictionary<string, Func<JSONObject, Effect>>();
            constructors[LetterDetectorEffect.TypeCode] = LetterDetectorEffect.Make;
            constructors[BonusHighlightEffect.TypeCode] = BonusHighlightEffect.Make;
            constructors[HighlightTilesEffect.TypeCode] = HighlightTilesEffect.Make;
            constructors[ShootForTheStarsEffect.TypeCode] = ShootForTheStarsEffect.Make;
            constructors[HighlightPlayableMovesEffect.TypeCode] = HighlightPlayableMovesEffect.Make;
            constructors[HighlightPlayableTilesEffect.TypeCode] = HighlightPlayableTilesEffect.Make;
            constructors[HintBestPlayEffect.TypeCode] = HintBestPlayEffect.Make;
            constructors[NTileDetectorHighlightEffect.TypeCode] = NTileDetectorHighlightEffect.Make;
        }

        var type = (string)obj["Type"];
        // An unregistered type code makes the Dictionary indexer throw KeyNotFoundException.
        return constructors[type](obj);
    }
}
