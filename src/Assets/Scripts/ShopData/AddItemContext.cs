/*
 * Carries an optional Champ into item-granting calls; the parameterless constructor leaves it
 * null, so HasChamp is false.
 */
using UnityEngine;

public class AddItemContext {
    private Champ champ;

    public AddItemContext(Champ _champ) {
        champ = _champ;
    }

    public AddItemContext() {
        champ = null;
    }

    public bool HasChamp { get { return champ != null; } }
    public Champ Champ { get { return champ; } }
}
