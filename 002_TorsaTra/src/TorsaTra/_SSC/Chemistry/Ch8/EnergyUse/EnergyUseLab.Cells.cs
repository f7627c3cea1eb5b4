/*
 * Maps element symbols to colours, radii and materials, builds labelled atom spheres and rods
 * between points, and keeps each atom's letter on the camera side of its sphere. Every label made
 * by `Atom` is registered with its sphere in `_letters`, and `PlaceLetters` moves the labels and
 * drops pairs whose objects are gone. The Daniell cell stage is built under `_ceRoot`: two
 * beakers, zinc and copper rods, a wired bulb, a salt bridge, drifting bridge ions and evenly
 * spaced electrons. `ResetCe` puts the cell back to its start state and refills the copper beaker
 * with new ions, and `ClearCeRefs` empties the cell's lists and references.
 */
using System.Collections.Generic;
using TextEl = TMPro.TextMeshProUGUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse {
/// Electrochemical cells: atom and bond models with element letters, and the Daniell cell stage
/// (zinc and copper half-cells, a salt bridge and a bulb).
public partial class EnergyUseLab {
    /// <summary>
    /// Any symbol not listed falls to the default grey, and a few symbols share a colour, such as K
    /// and Mn.
    /// </summary>
    static Color ElColor(string s) {
        switch (s) {
            case "H": return Hex("f1f3f5");
            case "Li": return Hex("cc5de8");
            case "Be": return Hex("94d82d");
            case "B": return Hex("ffc078");
            case "C": return Hex("5c636a");
            case "N": return Hex("4dabf7");
            case "O": return Hex("ff4d6d");
            case "F": return Hex("8ce99a");
            case "Ne": return Hex("ffc9c9");
            case "Na": return Hex("b197fc");
            case "Mg": return Hex("63e6be");
            case "Al": return Hex("c0c8d4");
            case "Si": return Hex("e0c097");
            case "P": return Hex("ffa94d");
            case "S": return Hex("ffd43b");
            case "Cl": return Hex("51cf66");
            case "Ar": return Hex("d0bfff");
            case "K": return Hex("9775fa");
            case "Ca": return Hex("dee2e6");
            case "He": return Hex("c3fae8");
            case "Kr": return Hex("a5d8ff");
            case "Xe": return Hex("91a7ff");
            case "Rn": return Hex("e599f7");
            case "Fe": return Hex("e8590c");
            case "Cu": return Hex("d9773a");
            case "Zn": return Hex("9fb3c8");
            case "Ag": return Hex("e9ecef");
            case "Pb": return Hex("7d8590");
            case "I": return Hex("9c36b5");
            case "Mn": return Hex("9775fa");
            case "Cr": return Hex("51cf66");
            case "Ba": return Hex("63e6be");
            default: return Hex("adb5bd");
        }
    }

    /// <summary>
    /// H gets .3, C, N, O and B get .42, F gets .4, and every other symbol gets .55.
    /// </summary>
    static float ElRad(string s) {
        switch (s) {
            case "H": return .3f;
            case "C": case "N": case "O": case "B": return .42f;
            case "F": return .4f;
            default: return .55f;
        }
    }

    /// <summary>
    /// Ag, Al, Fe, Cu, Zn and Pb get .84 and .85 for the third and fourth values instead of .8 and
    /// .04, and each material is named per symbol.
    /// </summary>
    Material ElMat(string s) {
        var c = ElColor(s);
        var metal = s == "Ag" || s == "Al" || s == "Fe" || s == "Cu" || s == "Zn" || s == "Pb";
        return Lit("atom_" + s, c, metal ? .84f : .8f, metal ? .85f : .04f, c * .04f);
    }

    /// <summary>
    /// As a property it calls `Lit` on every access.
    /// </summary>
    Material BondMat => Lit("bond_dark", Hex("3a4656"), .6f, .1f, Color.black);

    MeshRenderer Atom(Transform parent, string objName, string sym, float r, bool keep = false) {
        var mr = Ball(parent, objName, r, () => ElMat(sym), keep);
        // The scale is set to the diameter, so radius .42 gives a scale of .84.
        mr.transform.localScale = Vector3.one * (r * 2);
        // every atom uses the shared atom mesh
        var mf = mr.GetComponent<MeshFilter>();
        // The mesh is swapped only when it differs from `AtomMesh`, and a missing MeshFilter is
        // skipped.
        if (mf && mf.sharedMesh != AtomMesh) mf.sharedMesh = AtomMesh;

        var c = ElColor(sym);
        // Luma is .3R + .59G + .11B. For "H" (f1f3f5) it is about .95, so the ink is dark; for "C"
        // (5c636a) it is about .38, so the ink is white.
        var dark = c.r * .3f + c.g * .59f + c.b * .11f > .72f;     // dark ink on light atoms
        var lbl = Label(parent, sym, dark ? Hex("1b2430") : Color.white,
            r * (sym.Length > 1 ? 7.8f : 9.2f), objName + " Symbol");
        lbl.fontStyle = TMPro.FontStyles.Bold;
        lbl.transform.localPosition = mr.transform.localPosition;   // starts at the sphere's centre
        // Registers the label with its sphere so that `PlaceLetters` can follow the sphere later.
        _letters.Add(new KeyValuePair<TMPro.TextMeshPro, Transform>(lbl, mr.transform));
        return mr;
    }

    // Moves each atom letter to the side of its sphere that faces the camera
    void PlaceLetters() {
        // Without a camera no label is moved.
        var cam = Cam; if (!cam) return;
        var eye = cam.transform.position;
        // The loop runs backwards so that `RemoveAt` does not skip the next pair.
        for (var i = _letters.Count - 1; i >= 0; i--) {
            var lbl = _letters[i].Key; var host = _letters[i].Value;
            if (!lbl || !host) { _letters.RemoveAt(i); continue; }
            if (!lbl.gameObject.activeInHierarchy) continue;
            var at = host.position;
            var rad = host.lossyScale.x * .5f;
            // A sphere with world scale .84 has radius .42, so the letter sits .483 from the
            // centre toward the eye.
            lbl.transform.position = at + (eye - at).normalized * (rad * 1.15f);
        }
    }

    /// A rod between two points.
    Transform Bond(Transform parent, Vector3 a, Vector3 b, float thick, bool keep = false) {
        // Creates a cylinder with the bond material, then lets `Rod` stretch it between `a` and
        // `b`.
        var mr = MeshObj(parent, "Bond", CylMesh, BondMat, Vector3.one, keep);
        Rod(mr.transform, a, b, thick);
        return mr.transform;
    }

    // -------------------------------------------------------------------- cell lab
    void ClearCeRefs() {
        // Empties every cell list and nulls the question and button references together, so none
        // still point at destroyed objects.
        _ceEls.Clear(); _ceElS.Clear(); _ceBIons.Clear(); _ceBIonS.Clear();
        _ceCuI.Clear(); _ceZnI.Clear(); _ceMoving.Clear(); _ceMeters.Clear(); _ceMatch.Clear();
        _ceQ = null; _ceAsk = null;
        _ceSw = _ceBrBtn = _ceFastBtn = null;
    }

    Material CeWireMat => Lit("wire_red", Hex("b02020"), .55f, .3f, Color.black);

    void BuildCeStage() {
        _ceRoot = Node("Cell Model", _view, false).transform;
        _ceRoot.localPosition = CeOff;
        var r = _ceRoot;

        Box(r, "Bench", Lit("bench", Hex("2b2f36"), .35f, .1f, Color.black),
            new Vector3(0, -.1f, 0), new Vector3(8.4f, .2f, 3.2f));

        // a bridge connects two different half-cells, so each beaker holds its own solution:
        // Zn on the left in ZnSO₄(aq), Cu on the right in CuSO₄(aq).
        _ceL = MakeBeaker(r, "ZnSO4 Beaker", 0.78f, 0.75f, Hex("dee2e6", .35f));
        // The zinc beaker sits at x = −2.2 and the copper beaker at x = 2.2, and each rod, tag and
        // ion position uses the same centres.
        _ceL.g.localPosition = new Vector3(-2.2f, 0, 0);
        _ceR = MakeBeaker(r, "CuSO4 Beaker", 0.78f, 0.75f, Hex("1c7ed6", .6f));
        _ceR.g.localPosition = new Vector3(2.2f, 0, 0);

        // Thin electrodes that reach well above the beaker, so the wire clears the beaker and the bridge
        _ceZn = Box(r, "Zinc Rod", Lit("zinc", Hex("9fb3c8"), .65f, .85f, Color.black),
            new Vector3(-2.2f, 1.75f, 0), new Vector3(.4f, 3f, .16f)).transform;
        // Both rods are 3 tall and centred at y = 1.75, so they span y = .25 to 3.25, and the
        // wires start at y = 3.2 just below their tops.
        _ceCu = Box(r, "Copper Rod", Lit("copper", Hex("d9773a"), .72f, .85f, Color.black),
            new Vector3(2.2f, 1.75f, 0), new Vector3(.4f, 3f, .16f)).transform;
        Tag3D(r, "Zn", Color.white, 4.6f, new Vector3(-2.85f, 3f, 0));
        Tag3D(r, "Cu", Color.white, 4.6f, new Vector3(2.85f, 3f, 0));
        Tag3D(r, "ZnSO<sub>4</sub> দ্রবণ", Hex("dee2e6"), 3.8f, new Vector3(-2.2f, -.55f, 1.5f));
        Tag3D(r, "CuSO<sub>4</sub> দ্রবণ", Hex("a5d8ff"), 3.8f, new Vector3(2.2f, -.55f, 1.5f));

        // Each wire stops at x = ±.3, leaving a gap at x = 0 that the .52-wide socket covers.
        Rods(r, "Wire", CeWireMat, .09f, new[] { new Vector3(-2.2f, 3.2f, 0), new Vector3(-2.2f, 4.3f, 0), new Vector3(-.3f, 4.3f, 0) });
        Rods(r, "Wire", CeWireMat, .09f, new[] { new Vector3(.3f, 4.3f, 0), new Vector3(2.2f, 4.3f, 0), new Vector3(2.2f, 3.2f, 0) });
        Cyl(r, "Socket", Steel, new Vector3(0, 4.3f, 0), new Vector3(.52f, .36f, .52f), Quaternion.identity);

        _ceBulb = Ball(r, "Bulb", 0.45f, () => Glass("bulb_glass", Hex("fff3bf", .35f), .95f), false);
        _ceBulb.transform.localPosition = new Vector3(0, 4.85f, 0);
        _ceBulbT = _ceBulb.transform;
        var n = Ring(r, "Filament", 0.12f, 0.02f, Hex("ffa94d"), false);
        n.transform.localPosition = new Vector3(0, 4.85f, 0); n.transform.localRotation = Quaternion.Euler(90, 0, 0);
        _ceFil = n.GetComponent<MeshRenderer>();
        _ceGlow = Glow(r, Hex("ffd43b"), 3.2f, "Bulb Glow", false);
        _ceGlow.localPosition = new Vector3(0, 4.85f, 0);

        var bridgeMesh = Own(TubeAlong(CeBridge, .17f, .17f, 80, 12, false));
        _ceBridge = Solid(r, "Salt Bridge", bridgeMesh, Glass("bridge_glass", Hex("f1f3f5", .55f), .9f),
            Vector3.zero, Vector3.one, Quaternion.identity, false);
        _ceBridgeLabel = Tag3D(r, "লবণ সেতু", Hex("f1f3f5"), 3.8f, new Vector3(0, 3.85f, -.55f));
        _ceBridgeMid = Node("Bridge Mid", r, false).transform;
        _ceBridgeMid.localPosition = new Vector3(0, 3.45f, -.55f);
        // There are eight bridge ions with start fractions 0, .125 … .875, alternating colour
        // between even and odd indexes.
        for (var i = 0; i < 8; i++) {                        // counter-ions drifting through the bridge
            _ceBIons.Add(Glowing(r, "Bridge Ion", .07f, i % 2 == 1 ? Hex("9775fa") : Hex("51cf66"), .6f));
            _ceBIonS.Add(i / 8f);
        }

        // There are fourteen electrons spaced 8.6 / 14 ≈ .61 apart, with start distances from 0 to
        // about 7.99.
        for (var i = 0; i < 14; i++) {                   // the electron flow, evenly spaced along the path
            _ceEls.Add(Glowing(r, "Electron", .075f, Hex("ffd43b"), 1.4f));
            _ceElS.Add(i / 14f * 8.6f);
        }
        _ceELabel = Tag3D(r, "e<sup>−</sup>", Hex("ffe066"), 3.4f, new Vector3(-2.55f, 4f, 0));
        _ceArrow = Tag3D(r, "ইলেকট্রনের পথ →", Hex("ffe066"), 3.4f, new Vector3(0, 3.95f, .2f));
        _ceIonRoot = Node("Ions", r, false).transform;
    }

    /// <summary>
    /// Picks a point around x = `cx`, offset in x by cos of one random angle times .35–1, in z by
    /// sin of another random angle times .3–.8, at a height of .3–1.7.
    /// </summary>
    Vector3 CeIn(float cx) {
        return new Vector3(cx + Mathf.Cos(Rnd(0, 6.283f)) * Rnd(0.35f, 1f),
                           Rnd(0.3f, 1.7f),
                           Mathf.Sin(Rnd(0, 6.283f)) * Rnd(0.3f, 0.8f));
    }

    /// <summary>
    /// Destroys the old ions and clears all three ion lists, then places 16 Cu²⁺ ions in the copper
    /// beaker, each with a velocity of `RndV(-1, 1)` × .15.
    /// </summary>
    void CeBuildIons() {
        ClearChildren(_ceIonRoot);
        _ceCuI.Clear(); _ceZnI.Clear(); _ceMoving.Clear();
        for (var i = 0; i < 16; i++) {
            var m = Glowing(_ceIonRoot, "Cu2+", .1f, Hex("4dabf7"), .5f);
            m.transform.localPosition = CeIn(2.2f);
            _ceCuI.Add(new CeIon { r = m, v = RndV(-1, 1) * .15f });
        }
    }

    void ResetCe() {
        // Progress goes to 0 with the switch open, the bridge in, normal speed and the on-timer
        // zeroed.
        _ceP = 0; _ceOn = false; _ceBr = true; _ceFast = false; _ceTOn = 0;
        CeBuildIons();                                       // fresh Cu2+ ions in the copper half-cell
        // Restores the zinc rod to the size it was built with and brings back the bridge and its
        // label.
        if (_ceZn) _ceZn.localScale = new Vector3(.4f, 3f, .16f);
        if (_ceBridge) _ceBridge.gameObject.SetActive(true);
        if (_ceBridgeLabel) _ceBridgeLabel.gameObject.SetActive(true);
        SetExtents(4.4f, 3.2f);
        SetTitle("ড্যানিয়েল সেল", Color.white);
        QRestart(_ceQ);
        Note(_ceMsg, "দণ্ড, দ্রবণ, লবণ সেতু বা বাতিতে চাপ দিয়ে দেখুন কোনটা কী। তারপর ওপরের প্রশ্নে অনুমান করুন।");
        CeUI();
    }

    /// <summary>
    /// The second note overwrites the one set by `ResetCe`, so the order of these two calls decides
    /// which message shows.
    /// </summary>
    void CeReset() { ResetCe(); Note(_ceMsg, "নতুন সেল তৈরি। দণ্ড আর দ্রবণ আবার আগের মতো।"); }

    /// <summary>
    /// The on-timer restarts at 0 on every toggle, both when switching on and when switching off.
    /// </summary>
    void CeToggleSwitch() { _ceOn = !_ceOn; _ceTOn = 0; CeUI(); }
}
}
