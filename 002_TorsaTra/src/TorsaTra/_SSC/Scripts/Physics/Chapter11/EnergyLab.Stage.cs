/*
 * Rebuilds a 3D electricity lab scene from the current simulation state and turns mouse clicks on
 * it into changes to that state. ApplyStage picks a furnished room or, in "series" mode, a rooftop
 * with two poles. It places parts for each device, records clickable spheres in _hits and
 * current-carrying wire routes, sets sun and room lights, then calls FlowElectrons to animate dots
 * along those routes. At the end it hides pooled parts and labels that this pass did not mark
 * used. HandleClick ray-picks against the _hits list from the most recent ApplyStage, so
 * ApplyStage must have run at least once before clicks can land on anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class EnergyLab : MonoBehaviour
    {
        /// <summary>
        /// Each call clears the hit list and path lists and rebuilds them from scratch. Anything
        /// placed earlier but not touched in this call is hidden by the sweep at the end.
        /// </summary>
        void ApplyStage()
        {
            // Falls back to the main camera; with no camera at all nothing is rebuilt and the
            // previous frame's hits stay in place.
            if (!_cam)
            {
                _cam = Camera.main;
            }

            if (!_cam)
            {
                return;
            }

            Sim s = _sim;
            String mode = _cur.mode;
            Boolean sketch = mode == "series";
            // Wire and light counters, hits and paths restart at zero so indices handed out below
            // are dense for this call.
            _wireCount = _lightsUsed = 0;
            _hits.Clear();
            _paths.Clear();
            _pathI.Clear();
            Int32 shadowCount = 0;
            Single noon = 0f;
            // Series mode uses a fixed dark sky and leaves noon at 0, which keeps the sun disc,
            // sunlight and daylight dimming of the room light all off.
            Color sky = sketch ? new Color(0.04f, 0.08f, 0.15f) : SkyColor(s.hour, out noon);

            // Camera position in stage space decides which walls to build. For example, a camera
            // at z = 4 gives frontView true and the back wall at z = -3.2 is built; a camera at z
            // = -4 is behind that wall and it is skipped. rightView uses the left wall at x = -5.2
            // the same way.
            Vector3 camSt = _stage.InverseTransformPoint(_cam.transform.position);
            Boolean frontView = camSt.z > -3.1f;
            Boolean rightView = camSt.x > -5.1f;

            if (!sketch)
            {
                // The floor and its plank lines are only placed when the camera is above the floor
                // plane (stage y > 0).
                if (camSt.y > 0f)
                {
                    Box(_floor, L(0f, -0.05f, 0f), new Vector3(10.4f, 0.1f, 6.4f), Quaternion.identity);
                    // Plank lines are spaced 0.6 apart starting at z = -3, one per entry in
                    // _planks.
                    for (Int32 k = 0; k < _planks.Length; k++)
                    {
                        Box(_planks[k], L(0f, 0.001f, -3f + k * 0.6f), new Vector3(10.4f, 0.004f, 0.012f), Quaternion.identity);
                    }
                }

                Box(_rug, L(-0.4f, 0.006f, 0.6f), new Vector3(3.8f, 0.012f, 2.4f), Quaternion.identity);
                Box(_rugInner, L(-0.4f, 0.013f, 0.6f), new Vector3(3.3f, 0.004f, 1.9f), Quaternion.identity);

                // The sofa and its shadow are left out in "cur" mode.
                if (mode != "cur")
                {
                    Box(_sofaBase, L(-2.9f, 0.22f, -2.6f), new Vector3(2.1f, 0.44f, 0.85f), Quaternion.identity);
                    Box(_sofaBack, L(-2.9f, 0.62f, -2.98f), new Vector3(2.1f, 0.6f, 0.18f), Quaternion.identity);
                    Box(_sofaArmA, L(-3.95f, 0.36f, -2.6f), new Vector3(0.18f, 0.5f, 0.85f), Quaternion.identity);
                    Box(_sofaArmB, L(-1.85f, 0.36f, -2.6f), new Vector3(0.18f, 0.5f, 0.85f), Quaternion.identity);
                    Box(_sofaCushA, L(-3.35f, 0.66f, -2.82f), new Vector3(0.45f, 0.4f, 0.12f), Quaternion.Euler(-12f, 0f, 0f));
                    Box(_sofaCushB, L(-2.45f, 0.66f, -2.82f), new Vector3(0.45f, 0.4f, 0.12f), Quaternion.Euler(-12f, 0f, 0f));
                    // Each Shadow call takes the next index, so shadowCount is also how many
                    // shadows this pass used.
                    Shadow(shadowCount++, -2.9f, -2.55f, 2.6f, 1.2f);
                }

                Seg(_pot, L(-4.6f, 0f, 2.5f), L(-4.6f, 0.45f, 2.5f), 0.2f);
                Ball(_plant, L(-4.6f, 0.75f, 2.5f), 0.38f);

                // পেছনের দেয়াল + জানালা
                if (frontView)
                {
                    Box(_backWall, L(0f, 1.8f, -3.2f), new Vector3(10.4f, 3.6f, 0.12f), Quaternion.identity);
                    Box(_corniceBack, L(0f, 3.55f, -3.1f), new Vector3(10.4f, 0.1f, 0.1f), Quaternion.identity);
                    Box(_skirtBack, L(0f, 0.07f, -3.12f), new Vector3(10.4f, 0.14f, 0.04f), Quaternion.identity);

                    // ফ্রেমড ছবি (সোফার মাথার উপরে)
                    Box(_artFrame, L(-2.9f, 1.85f, -3.12f), new Vector3(1.3f, 0.85f, 0.05f), Quaternion.identity);
                    Box(_art, L(-2.9f, 1.85f, -3.09f), new Vector3(1.15f, 0.7f, 0.02f), Quaternion.identity);

                    Box(_curtainA, L(0.3f, 1.65f, -3.04f), new Vector3(0.45f, 2.1f, 0.06f), Quaternion.identity);
                    Box(_curtainB, L(2.9f, 1.65f, -3.04f), new Vector3(0.45f, 2.1f, 0.06f), Quaternion.identity);

                    // The sky colour from SkyColor is applied to the window material before the
                    // window pane is placed.
                    SetColor(_skyMat, sky);
                    Box(_window, L(1.6f, 1.75f, -3.13f), new Vector3(2.2f, 1.4f, 0.02f), Quaternion.identity);
                    Box(_frame[0], L(1.6f, 2.45f, -3.1f), new Vector3(2.3f, 0.08f, 0.08f), Quaternion.identity);
                    Box(_frame[1], L(1.6f, 1.05f, -3.1f), new Vector3(2.3f, 0.08f, 0.08f), Quaternion.identity);
                    Box(_frame[2], L(0.5f, 1.75f, -3.1f), new Vector3(0.08f, 1.46f, 0.08f), Quaternion.identity);
                    Box(_frame[3], L(2.7f, 1.75f, -3.1f), new Vector3(0.08f, 1.46f, 0.08f), Quaternion.identity);
                    Box(_frame[4], L(1.6f, 1.75f, -3.1f), new Vector3(0.05f, 1.4f, 0.05f), Quaternion.identity);
                    Box(_sill, L(1.6f, 1f, -3f), new Vector3(2.5f, 0.05f, 0.22f), Quaternion.identity);
                    // The sun disc appears in the window only when noon is above 0.3.
                    if (noon > 0.3f)
                    {
                        Seg(_sun, L(1.1f, 2f, -3.125f), L(1.1f, 2f, -3.11f), 0.16f);
                    }
                }

                // বাম দেয়াল + কর্নিস/স্কার্টিং
                if (rightView)
                {
                    Box(_leftWall, L(-5.2f, 1.8f, 0f), new Vector3(0.12f, 3.6f, 6.4f), Quaternion.identity);
                    Box(_corniceLeft, L(-5.1f, 3.55f, 0f), new Vector3(0.1f, 0.1f, 6.4f), Quaternion.identity);
                    Box(_skirtLeft, L(-5.12f, 0.07f, 0f), new Vector3(0.04f, 0.14f, 6.4f), Quaternion.identity);
                }

                // lx is the board's x just inside the left wall; the board's door, screen, fuse
                // and lever sit at small x offsets from it so they stack outward from the wall.
                Single lx = -5.05f, bz = BoardZ;
                Box(_boardBox, L(lx, BoardY, bz), new Vector3(0.18f, 1.1f, 0.9f), Quaternion.identity);
                Box(_boardDoor, L(lx + 0.095f, BoardY, bz), new Vector3(0.02f, 1.04f, 0.84f), Quaternion.identity);
                Box(_boardScreen, L(lx + 0.11f, 1.92f, bz), new Vector3(0.02f, 0.28f, 0.62f), Quaternion.identity);
                Box(_boardFuse, L(lx + 0.12f, 1.45f, bz), new Vector3(0.06f, 0.28f, 0.18f), Quaternion.identity);
                Box(_boardLever, L(lx + 0.17f, 1.48f, bz), new Vector3(0.06f, 0.1f, 0.06f), Quaternion.identity);
                // Lever colour follows _fuseOk: green while the fuse is intact, red once it has
                // blown.
                SetColor(_leverMat, _fuseOk ? new Color32(16, 185, 129, 255) : new Color32(239, 68, 68, 255));
                // The board's hit sphere (radius 0.7) is what HandleClick uses to reopen the fuse
                // in "cur" mode.
                _hits.Add(new Hit { kind = "board", pos = L(lx, BoardY, bz), r = 0.7f });

                Seg(_wireL, L(lx, RY, -3f), L(RailX, RY, -3f), 0.03f);
                Seg(_wireN, L(lx, 3.18f, -3f), L(RailX, 3.18f, -3f), 0.03f);
                // Drops a wire from the ceiling run down to the top of the board.
                W(L(lx, RY, -3f), L(lx, 2.2f, bz));

                ShowLabel("board", BoardText(), L(-4.4f, 0.75f, -1.2f), MeterInk, 1f, true);
            }
            else
            {
                // Rooftop layout for series mode: slab, two parapets and two poles whose tops
                // (-3.4, 3.1) and (3.8, 3.1) anchor the series and parallel wiring built after the
                // device loop.
                Box(_slab, L(0f, -0.1f, 0f), new Vector3(10.4f, 0.2f, 6.4f), Quaternion.identity);
                Box(_parapetA, L(-5.1f, 0.35f, 0f), new Vector3(0.2f, 0.7f, 6.4f), Quaternion.identity);
                Box(_parapetB, L(0f, 0.35f, -3.1f), new Vector3(10.4f, 0.7f, 0.2f), Quaternion.identity);
                Seg(_poleA, L(-3.4f, 0f, -0.6f), L(-3.4f, 3.1f, -0.6f), 0.07f);
                Seg(_poleB, L(3.8f, 0f, -0.6f), L(3.8f, 3.1f, -0.6f), 0.07f);
                Ball(_capA, L(-3.4f, 3.1f, -0.6f), 0.09f);
                Ball(_capB, L(3.8f, 3.1f, -0.6f), 0.09f);
            }

            Int32 shownFan = 0;
            Int32 shownBulb = 0;
            // roomBulbCount is the number of devices of kind "fan"; it is compared with shownFan
            // below to label only the last fan placed.
            Int32 roomBulbCount = s.devs.Count(d => d.kind == "fan");
            Int32 totalBulbCount = s.devs.Count(d => d.kind == "bulb");
            Single roomGlowSum = 0f;
            for (Int32 i = 0; i < s.devs.Count; i++)
            {
                Dev d = s.devs[i];
                switch (d.kind)
                {
                    case "fan":
                        // Devices beyond the pooled fan set are skipped entirely; the continue
                        // moves to the next device, so no parts, wire, path or hit are made for
                        // them.
                        if (shownFan >= _fans.Length)
                        {
                            continue;
                        }

                        Fan3 f3 = _fans[shownFan++];
                        if (d.on)
                        {
                            // The angle is fed to Cos/Sin in radians, so a running fan turns 15
                            // rad per second; an off fan keeps its last angle.
                            f3.angle += 15f * Time.deltaTime;
                        }

                        Seg(f3.canopy, L(d.x, 3.24f, d.z), L(d.x, 3.32f, d.z), 0.09f);
                        Seg(f3.rod, L(d.x, d.y + 0.05f, d.z), L(d.x, 3.24f, d.z), 0.022f);
                        // The motor transform is set directly to the device position with no
                        // rotation and unit scale.
                        Transform motor = Use(f3.motor);
                        motor.localPosition = L(d.x, d.y, d.z);
                        motor.localRotation = Quaternion.identity;
                        motor.localScale = Vector3.one;
                        Ball(f3.cap, L(d.x, d.y - 0.1f, d.z), 0.04f);
                        for (Int32 b = 0; b < 3; b++)
                        {
                            // 2.094 rad is about 120°, so the three blades and holders are spread
                            // evenly: at angle 0 the blades point along 0°, 120° and 240°.
                            Single a = f3.angle + b * 2.094f;
                            Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                            // Blades get an extra 12° tilt about their own axis on top of the
                            // outward rotation; holders use the outward rotation only.
                            Quaternion q = Quaternion.FromToRotation(Vector3.right, dir) * Quaternion.Euler(12f, 0f, 0f);
                            Box(f3.holders[b], L(d.x, d.y - 0.02f, d.z) + dir * 0.22f, new Vector3(0.16f, 0.025f, 0.05f), Quaternion.FromToRotation(Vector3.right, dir));
                            Box(f3.blades[b], L(d.x, d.y - 0.03f, d.z) + dir * 0.62f, new Vector3(0.78f, 0.014f, 0.17f), q);
                        }

                        W(L(d.x, RY, -3f), L(d.x, RY, d.z));
                        if (d.on)
                        {
                            // Only devices that are on get a path; its points run from the rail at
                            // z = -3 across the ceiling to the device, in that order, because
                            // electrons are placed by distance along the list.
                            List<Vector3> pf = Path(d.I);
                            pf.Add(L(d.x, RY, -3f));
                            pf.Add(L(d.x, RY, d.z));
                            pf.Add(L(d.x, d.y + 0.05f, d.z));
                        }

                        _hits.Add(new Hit
                            { kind = "fan", key = "fan", pos = L(d.x, d.y, d.z), r = 0.9f });
                        // The fan label is shown once, on the last fan placed, except in "cur"
                        // mode where every fan is labelled.
                        if (shownFan == roomBulbCount || mode == "cur")
                        {
                            ShowLabel("d" + i, DevLabel(d), L(d.x, d.y + 0.5f, d.z), d.on ? Ink : Muted, 0.8f, true);
                        }

                        break;

                    case "bulb":
                        if (shownBulb >= _bulbs.Length)
                        {
                            continue;
                        }

                        Bulb3 b0 = _bulbs[shownBulb++];
                        // In sketch mode the bulb hangs from 2.95 instead of RY.
                        Single by = sketch ? 2.95f : RY;
                        // An off bulb contributes zero glow; on bulbs add their glow to
                        // roomGlowSum, which later drives the room light.
                        Single gl = d.on ? d.glow : 0f;
                        roomGlowSum += gl;
                        PlaceBulb(b0, L(d.x, d.y + 0.12f, d.z), false, 1f, gl, d.led, by);
                        // In series mode bulbs get no ceiling drop or per-bulb path here; their
                        // wiring is built after the loop from the pole layout.
                        if (mode != "series")
                        {
                            W(L(d.x, RY, -3f), L(d.x, RY, d.z));
                            if (d.on)
                            {
                                List<Vector3> pb = Path(d.I);
                                pb.Add(L(d.x, RY, -3f));
                                pb.Add(L(d.x, RY, d.z));
                                pb.Add(L(d.x, d.y + 0.36f, d.z));
                            }
                        }

                        _hits.Add(new Hit
                            { kind = "bulb", key = "bulb", pos = L(d.x, d.y - 0.08f, d.z), r = 0.35f });
                        // Bulb labels: every bulb in series mode or "cur" mode, otherwise only the
                        // last bulb. For example, with 3 bulbs only the third is labelled.
                        if (mode == "series" || shownBulb == totalBulbCount || mode == "cur")
                        {
                            ShowLabel("d" + i, DevLabel(d), L(d.x, d.y - 0.5f, d.z), d.on ? Ink : Muted, 0.8f, true);
                        }

                        break;

                    case "fridge":
                        Box(_fridgeBody, L(d.x, 0.62f, d.z), new Vector3(0.9f, 1.24f, 0.75f), Quaternion.identity);
                        Box(_fridgeTop, L(d.x, 1.53f, d.z), new Vector3(0.9f, 0.54f, 0.75f), Quaternion.identity);
                        Box(_fridgeGap, L(d.x, 1.255f, d.z + 0.376f), new Vector3(0.88f, 0.02f, 0.01f), Quaternion.identity);
                        Box(_fridgeHandleA, L(d.x - 0.32f, 0.95f, d.z + 0.41f), new Vector3(0.035f, 0.42f, 0.05f), Quaternion.identity);
                        Box(_fridgeHandleB, L(d.x - 0.32f, 1.52f, d.z + 0.41f), new Vector3(0.035f, 0.26f, 0.05f), Quaternion.identity);
                        Ball(_fridgeLed, L(d.x + 0.3f, 1.65f, d.z + 0.38f), 0.025f);
                        // The small fridge LED is green and emissive while on, grey with no
                        // emission while off.
                        SetColor(_fridgeLedMat, d.on ? new Color32(16, 185, 129, 255) : new Color32(68, 68, 68, 255));
                        SetEmission(_fridgeLedMat, d.on ? new Color(0.06f, 0.72f, 0.5f) * 1.5f : Color.black);
                        Shadow(shadowCount++, d.x, d.z, 1.3f, 1.1f);
                        W(L(d.x, RY, -3f), L(d.x, 1.8f, d.z));
                        if (d.on)
                        {
                            List<Vector3> pr = Path(d.I);
                            pr.Add(L(d.x, RY, -3f));
                            pr.Add(L(d.x, 1.8f, d.z));
                        }

                        _hits.Add(new Hit
                            { kind = "fridge", key = "fridge", pos = L(d.x, 0.9f, d.z), r = 1f });
                        ShowLabel("d" + i, DevLabel(d), L(d.x, 2.05f, d.z), d.on ? Ink : Muted, 0.8f, true);
                        break;

                    case "iron":
                        Box(_ironTop, L(d.x, 0.77f, d.z), new Vector3(1.4f, 0.05f, 0.7f), Quaternion.identity);
                        // Leg offsets are paired by index: legs 0 and 1 are at z -0.28, legs 2 and
                        // 3 at z +0.28, with x alternating -0.62 and +0.62.
                        Single[] lx2 = { -0.62f, 0.62f, -0.62f, 0.62f }, lz2 = { -0.28f, -0.28f, 0.28f, 0.28f };
                        for (Int32 j3 = 0; j3 < 4; j3++)
                        {
                            Box(_ironLegs[j3], L(d.x + lx2[j3], 0.375f, d.z + lz2[j3]), new Vector3(0.05f, 0.75f, 0.05f), Quaternion.identity);
                        }

                        Box(_ironPlate, L(d.x, 0.81f, d.z), new Vector3(0.5f, 0.025f, 0.26f), Quaternion.identity);
                        Box(_ironBody, L(d.x, 0.86f, d.z), new Vector3(0.48f, 0.1f, 0.25f), Quaternion.identity);
                        Seg(_ironHandle, L(d.x - 0.12f, 0.95f, d.z), L(d.x + 0.12f, 0.95f, d.z), 0.025f);
                        // The iron's sole plate glows orange only while the iron is on.
                        SetEmission(_plateMat, d.on ? new Color(1f, 0.27f, 0f) * 1.1f : Color.black);
                        Shadow(shadowCount++, d.x, d.z, 1.8f, 1f);
                        // The iron's wire comes down at RailX rather than above the device, then
                        // runs sideways to the iron at 0.95 height.
                        W(L(RailX, RY, -3f), L(RailX, 0.95f, d.z));
                        W(L(RailX, 0.95f, d.z), L(d.x + 0.3f, 0.9f, d.z));
                        if (d.on)
                        {
                            List<Vector3> pi2 = Path(d.I);
                            pi2.Add(L(RailX, RY, -3f));
                            pi2.Add(L(RailX, 0.95f, d.z));
                            pi2.Add(L(d.x + 0.3f, 0.9f, d.z));
                        }

                        _hits.Add(new Hit
                            { kind = "iron", key = "iron", pos = L(d.x, 0.85f, d.z), r = 0.8f });
                        ShowLabel("d" + i, DevLabel(d), L(d.x, 1.25f, d.z), d.on ? Ink : Muted, 0.8f, true);
                        break;
                }
            }

            // Pooled bulbs not used this pass have their lights turned off so a removed bulb stops
            // lighting the scene.
            for (Int32 k = shownBulb; k < _bulbs.Length; k++)
            {
                if (_bulbs[k].light.enabled)
                {
                    _bulbs[k].light.enabled = false;
                }
            }

            if (mode == "series")
            {
                List<Dev> ds = s.devs;
                // Series: one chain runs from the left pole top through each device's socket at z
                // = -0.6 to the right pole at 2.85 height. Consecutive points are joined, both
                // poles get a vertical drop, and the whole chain becomes one path carrying s.I.
                if (_ser)
                {
                    List<Vector3> chain = new List<Vector3> { L(-3.4f, 3.0f, -0.6f) };
                    chain.AddRange(ds.Select(d => L(d.x, d.y + 0.36f, -0.6f)));
                    chain.Add(L(3.8f, 2.85f, -0.6f));
                    for (Int32 k = 1; k < chain.Count; k++)
                    {
                        W(chain[k - 1], chain[k]);
                    }

                    W(L(-3.4f, 3.0f, -0.6f), L(-3.4f, 0.7f, -0.6f));
                    W(L(3.8f, 2.85f, -0.6f), L(3.8f, 0.7f, -0.6f));
                    Path(s.I).AddRange(chain);
                }
                else
                {
                    // Parallel: two horizontal lines between the poles at heights 3.0 and 2.85,
                    // and each device gets its own drop at x - 0.05 and its own path carrying that
                    // device's current.
                    W(L(-3.4f, 3.0f, -0.6f), L(3.8f, 3.0f, -0.6f));
                    W(L(-3.4f, 2.85f, -0.6f), L(3.8f, 2.85f, -0.6f));
                    foreach (Dev d in ds)
                    {
                        W(L(d.x - 0.05f, 3.0f, -0.6f), L(d.x - 0.05f, d.y + 0.36f, -0.6f));
                        List<Vector3> pp = Path(d.I);
                        pp.Add(L(d.x - 0.05f, 3.0f, -0.6f));
                        pp.Add(L(d.x - 0.05f, d.y + 0.36f, -0.6f));
                    }
                }

                ShowLabel("conn", _ser ? "শ্রেণি: একটাই পথ · I = " + N(_is, 3) + " A" : "সমান্তরাল: প্রতিটি আলাদা পথ · মোট I = " + N(_ip, 3) + " A", L(0.2f, 3.45f, -0.6f), Gold, 0.9f, true);
            }

            if (mode == "res")
            {
                // Heat scales the hero bulb glow with power and warm-up: with warm = 1, P = 40
                // gives 0.5 and P = 100 clamps to 1.
                Single heat = s.warm * Mathf.Clamp01((Single)(Val("P") / 80));
                Seg(_heroStand, L(-0.3f, 0f, 2f), L(-0.3f, 0.1f, 2f), 0.42f);
                Seg(_heroSock, L(-0.3f, 0.1f, 2f), L(-0.3f, 0.3f, 2f), 0.2f);
                // Bulb filament glow heat (not additive red paint).
                PlaceBulb(_hero, L(-0.3f, 0.924f, 2f), true, 2.6f, heat, false, 0f);
                // The hero bulb's heat also counts toward the room light.
                roomGlowSum += heat;
                Shadow(shadowCount++, -0.3f, 2f, 1.4f, 1.4f);
                _hits.Add(new Hit
                    { kind = "hero", key = "hero", pos = L(-0.3f, 1.4f, 2f), r = 0.8f });
                // Filament size grows with the square root of power relative to 60 W. P = 60 gives
                // 1 (the middle word), P = 100 gives about 1.29 (above 1.05), and P = 15 clamps to
                // 0.5 (below 0.95).
                Single fil = Mathf.Clamp(Mathf.Sqrt((Single)Val("P") / 60f), 0.5f, 2.6f);
                String tnk = fil > 1.05f ? "মোটা" : fil < 0.95f ? "সরু" : "মাঝারি";
                // The label adds a warming suffix while warm is below 0.98 and switches to a pink
                // colour while warm is below 0.6.
                ShowLabel("hero", N(Val("P"), 3) + " W বাতি|(ফিলামেন্ট " + tnk + ")\nR = " + N(s.Rnow, 4) + " Ω · I = " + N(s.Inow, 3) + " A" + (s.warm < 0.98f ? " (গরম হচ্ছে)" : ""), L(-0.3f, 2.3f, 2f), s.warm < 0.6f ? (Color)new Color32(255, 140, 149, 255) : Gold, 0.85f, true);
            }
            else if (_hero.light.enabled)
            {
                _hero.light.enabled = false;
            }

            if (_sunLight)
            {
                // Sunlight is noon × 2.2 and is disabled at or below 0.05, so night and sketch
                // mode turn it off.
                Single sun = sketch ? 0f : noon * 2.2f;
                _sunLight.intensity = sun;
                _sunLight.enabled = sun > 0.05f;
            }

            if (_roomLight)
            {
                // Room light grows with total bulb glow, is capped at 2.2 and is dimmed by
                // daylight. For example, glow sum 4 gives 1.4; at noon = 1 that is multiplied by
                // 0.3 to 0.42, then by roomLightStrength.
                Single roomLit = sketch ? 0f : Mathf.Min(2.2f, roomGlowSum * 0.35f) * (1f - noon * 0.7f) * roomLightStrength;
                _roomLight.intensity = roomLit;
                _roomLight.enabled = roomLit > 0.01f;
            }

            // ফিউজ গলানো সতর্কবার্তা
            if (mode == "cur" && !_fuseOk)
            {
                ShowLabel("warn", "ফিউজ গলে গেছে! বোর্ডে ক্লিক করে নতুন ফিউজ লাগাও", L(0f, 2.9f, 1f), new Color32(255, 140, 149, 255), 1f, true);
            }

            // A null HUD text means no HUD label is shown this pass.
            String hud = HudText();
            if (hud != null)
            {
                ShowLabel("hud", hud, L(0f, 4.6f, -2.6f), Ink, 0.9f, true);
            }

            if (_playing)
            {
                ShowLabel("phase", PhaseText(s.p), L(0f, 0.05f, 3.2f), Ink, 1f, true);
            }

            // Electrons are laid out only after every path for this pass has been collected.
            FlowElectrons();

            // --- ব্যবহার না-হওয়া অবজেক্ট লুকাও ---
            foreach (Part pt in _parts)
            {
                if (!pt.used && pt.go.activeSelf)
                {
                    pt.go.SetActive(false);
                }

                pt.used = false;
            }

            // Only the first _labelCount labels are swept, in the same way as parts.
            for (Int32 i = 0; i < _labelCount; i++)
            {
                StageLabel lb = _labels[i];
                if (!lb.used && lb.root.gameObject.activeSelf)
                {
                    lb.root.gameObject.SetActive(false);
                }

                lb.used = false;
            }
        }

        /// <summary>
        /// Places pooled electron dots along each current-carrying path. Spacing depends on path
        /// length, and speed depends on that path's current relative to the largest current.
        /// </summary>
        void FlowElectrons()
        {
            // _flow accumulates time so the dot offset keeps advancing across calls.
            _flow += 1.2f * Time.deltaTime;
            // The floor of 0.05 keeps the divisor positive when all currents are tiny or zero.
            Double mx = 0.05;
            foreach (var pi in _pathI)
            {
                mx = Math.Max(mx, pi);
            }

            // All dots are shifted 0.05 toward the camera along one shared direction so they draw
            // in front of the wires.
            var toCam = _stage.InverseTransformDirection(_cam.transform.position - _stage.position).normalized * 0.05f;
            Int32 n = 0;
            for (Int32 pi = 0; pi < _paths.Count; pi++)
            {
                // Paths with zero or negative current get no dots.
                if (_pathI[pi] <= 0)
                {
                    continue;
                }

                List<Vector3> pts = _paths[pi];
                Single len = 0;
                for (Int32 k = 1; k < pts.Count; k++)
                {
                    len += Vector3.Distance(pts[k - 1], pts[k]);
                }

                if (len <= 0)
                {
                    continue;
                }

                // About one dot per 0.32 of length, at least 2. For example, a path 3.2 long gets
                // 10 dots.
                Int32 cnt = Mathf.Max(2, Mathf.RoundToInt(len / 0.32f));
                // Speed runs from 0.4 for near-zero current up to 2.0 for the path with the
                // largest current.
                Single spd = 0.4f + 1.6f * (Single)(_pathI[pi] / mx);
                for (Int32 e = 0; e < cnt && n < _electrons.count; e++)
                {
                    // Dots start evenly spaced and all slide by _flow × spd, wrapping with Repeat
                    // so they loop from the path end back to its start.
                    Single d = Mathf.Repeat(e * len / cnt + _flow * spd, len);
                    SetDot(_electrons, n++, Along(pts, d) + toCam, electronSize);
                }
            }

            // Dots beyond those needed are collapsed to size 0 at the origin, so a pool that ran
            // out or was underused shows no stale dots.
            for (Int32 e = n; e < _electrons.count; e++)
            {
                SetDot(_electrons, e, Vector3.zero, 0f);
            }

            ShowDots(_electrons);
        }

        /// <summary>
        /// Returns the point at distance d along the polyline by subtracting whole segment lengths
        /// until d falls inside one. A distance past the end stops on the last point because the
        /// final segment always returns with the fraction capped at 1. A single-point list returns
        /// that point.
        /// </summary>
        static Vector3 Along(List<Vector3> pts, Single d)
        {
            for (Int32 k = 1; k < pts.Count; k++)
            {
                Single len = Vector3.Distance(pts[k - 1], pts[k]);
                if (d <= len || k == pts.Count - 1)
                {
                    // A zero-length segment returns its start point instead of dividing by zero.
                    return Vector3.Lerp(pts[k - 1], pts[k], len > 0 ? Mathf.Min(1f, d / len) : 0f);
                }

                d -= len;
            }

            return pts[pts.Count - 1];
        }

        /// <summary>
        /// Turns a short click on the stage into an action. A press over UI is ignored, a drag
        /// longer than 12 pixels is ignored, and the nearest hit sphere along the ray is chosen.
        /// </summary>
        void HandleClick()
        {
            if (!_cam)
            {
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                // A press counts when there is no EventSystem; otherwise only when neither the
                // mouse nor the first touch is over a UI object.
                _pressed = !EventSystem.current || !EventSystem.current.IsPointerOverGameObject() && (Input.touchCount <= 0 || !EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId));
                _pressAt = Input.mousePosition;
            }

            if (!Input.GetMouseButtonUp(0) || !_pressed)
            {
                return;
            }

            _pressed = false;

            // Release more than 12 pixels from the press point is treated as a drag, not a click.
            if (((Vector2)Input.mousePosition - _pressAt).magnitude > 12f)
            {
                return;
            }

            Vector2 sp = Input.mousePosition;
            Ray r = _cam.ScreenPointToRay(sp);
            // The ray is moved into stage space so it can be compared with hit positions, which
            // are stored in stage space.
            Vector3 o = _stage.InverseTransformPoint(r.origin), dir = _stage.InverseTransformDirection(r.direction).normalized;
            Int32 bi = -1;
            Single bt = Single.MaxValue;
            for (Int32 i = 0; i < _hits.Count; i++)
            {
                Hit h = _hits[i];
                // t is the projection of the hit centre onto the ray: the distance along dir to
                // the point closest to the sphere centre.
                Single t = Vector3.Dot(h.pos - o, dir);
                // A hit is skipped if it is behind the ray origin, if its centre is farther than r
                // from the ray, or if it is not closer than the best so far. For example, t = 5
                // with a 0.3 miss against a bulb's r = 0.35 is accepted.
                if (t < 0 || Vector3.Distance(o + dir * t, h.pos) > h.r || t >= bt)
                {
                    continue;
                }

                bt = t;
                bi = i;
            }

            // Clicking empty space closes any open popup.
            if (bi < 0)
            {
                ClosePop();
                return;
            }

            Hit hit = _hits[bi];
            String m = _cur.mode;

            // The board replaces a blown fuse in "cur" mode, does nothing in "energy" mode and
            // opens the "V" popup in other modes.
            if (hit.kind == "board")
            {
                if (m == "cur")
                {
                    _fuseOk = true;
                    ClosePop();
                    Changed();
                }
                else if (m != "energy")
                {
                    OpenPop("V", null, null, null, sp);
                }

                return;
            }

            // In "cur" mode a click on a device listed in DevKeys flips its on_ value between 0
            // and 1. Every other click in this mode ends here with no popup.
            if (m == "cur")
            {
                if (Array.IndexOf(DevKeys, hit.key) >= 0)
                {
                    _v["on_" + hit.key] = Val("on_" + hit.key) > 0 ? 0 : 1;
                    ClosePop();
                    Changed();
                }

                return;
            }

            // Clicking a bulb in series mode offers one action that switches between series and
            // parallel wiring, based on the current _ser.
            if (m == "series" && hit.kind == "bulb")
            {
                OpenPop("P", null, null,
                    new List<PopAction>
                    {
                        _ser
                            ? new PopAction { label = "সমান্তরালে জুড়ে দেখো", act = delegate { _ser = false; ClosePop(); Changed(); }, color = Gold }
                            : new PopAction { label = "শ্রেণিতে ফিরিয়ে নাও (বইয়ের প্রশ্ন)", act = delegate { _ser = true; ClosePop(); Changed(); }, color = Field }
                    }, sp);
                return;
            }

            // In "res" mode both the hero bulb and ordinary bulbs open the "P" popup.
            if (m == "res" && (hit.kind == "hero" || hit.kind == "bulb"))
            {
                OpenPop("P", null, null, null, sp);
                return;
            }

            if (m == "energy")
            {
                // The fan popup opens only if a control keyed "fP" exists; otherwise a fan click
                // falls through and does nothing.
                if (hit.kind == "fan" && _ctrls.Any(c => c.key == "fP"))
                {
                    OpenPop("fP", null, null, null, sp);
                    return;
                }

                // A bulb click in "energy" mode offers one action that swaps between LED and
                // ordinary bulbs, based on the current _led.
                if (hit.kind == "bulb")
                {
                    OpenPop("bP", null, null,
                        new List<PopAction>
                        {
                            _led
                                ? new PopAction { label = "সাধারণ বাতি ফিরিয়ে আনো", act = delegate { _led = false; ClosePop(); Changed(); }, color = Field }
                                : new PopAction { label = "LED দিয়ে বদলাও (প্রায় সমান আলো)", act = delegate { _led = true; ClosePop(); Changed(); }, color = Gold }
                        }, sp);
                }
            }
        }
    }
}
