/*
 * Builds and runs the hard-water bench in a lab split into partial files: a soft sample (tube 0)
 * and two hard ones (tubes 1 and 2), with soap, shaking, boiling and washing-soda steps.
 * BuildHwStage creates the 3D props and BuildHwControls/BuildHwInfo create the buttons, live
 * meters, results table and quiz. ResetHw must run after those, since it fills the tubes, clears
 * the table rows and selects tube 1. Button handlers only set per-tube targets and timers.
 * UpdateHw advances the shake and boil animations each frame, eases the foam and scum visuals
 * toward their targets, and calls HwShakeResult or HwBoilDone when a timer runs out.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
   public partial class AcidLab : MonoBehaviour
   {
      /// <summary>
      /// Creates one tube per sample, each holding hidden foam, scum and precipitate children. Also
      /// creates a click hotspot per tube, the selection ring, the burner station at HwBoilAt, the
      /// reagent shelf and a drop emitter whose land callback is HwSoapLand. Everything is parented
      /// under _hwRoot, which starts inactive and sits at HwOff.
      /// </summary>
      private void BuildHwStage()
      {
         _hwRoot = Node("Hard Water Model", _view, false).transform;
         _hwRoot.localPosition = HwOff;
         Transform bench = _hwRoot;
         LabBench(bench, 10f, 4.4f, Vector3.zero);
         TubeRack(bench, new Vector3(-1.4f, 0f, 0.3f), 3, 1f);
         Material foamMat = FoamMat;
         Material scumMat = Lit("soap_scum", Hex("d6d0c0", 1f), 0.12f, 0f, Color.black);
         Material pptMat = Lit("caco3_ppt", Hex("f8f9fa", 1f), 0.1f, 0f, Color.black);
         // Tubes are spaced 1 unit apart from x = -2.4, so their homes sit at -2.4, -1.4 and -0.4,
         // matching the three-slot rack at -1.4.
         for (int i = 0; i < 3; i++)
         {
            HwTube tube = new HwTube { home = new Vector3(-2.4f + i * 1f, 0.12f, 0.3f) };
            tube.v = MakeTube(bench, "Tube " + HwNames[i], HwLevel, HwWater(i));
            tube.v.g.localPosition = tube.home;
            tube.v.g.localScale = Vector3.one * HwTubeS;
            // Local height of the water surface inside the unscaled tube; foam, scum and fizz are
            // all anchored to it.
            float top = 1.192f;

            tube.foam = Node("Foam", tube.v.g, false).transform;
            tube.foam.localPosition = new Vector3(0f, top, 0f);
            // Lather balls step 2.399 rad (about 137°) apart so they spread round the tube. Rings
            // cycle j % 4 through radii 0.06, 0.135, 0.21 and 0.285. Integer division j / 5 stacks
            // them in layers at 0.08, 0.24, 0.40 and 0.56 (the last layer holds only j = 15..17).
            for (int j = 0; j < 18; j++)
            {
               Transform lather = Ball(tube.foam, "Lather", 0.09f, () => foamMat, false).transform;
               float angle = j * 2.399f;
               float radius = 0.06f + j % 4 * 0.075f;
               lather.localPosition = new Vector3(Mathf.Cos(angle) * radius, 0.08f + j / 5 * 0.16f, Mathf.Sin(angle) * radius);
               lather.localScale = Vector3.one * (0.13f + j % 3 * 0.04f);
            }

            tube.scum = Node("Scum", tube.v.g, false).transform;
            tube.scum.localPosition = new Vector3(0f, top + 0.01f, 0f);
            // Seven flat flakes float at the surface; even n sit at radius 0.085 and odd n at
            // 0.255, each turned another 40° about y.
            for (int n = 0; n < 7; n++)
            {
               float angle = n * 0.9f;
               Solid(tube.scum, "Flake", CylMesh, scumMat,
                  new Vector3(Mathf.Cos(angle) * 0.17f * (n % 2 + 0.5f), 0f, Mathf.Sin(angle) * 0.17f * (n % 2 + 0.5f)),
                  new Vector3(0.13f, 0.015f, 0.1f), Quaternion.Euler(0f, n * 40f, 0f), false);
            }

            // Lathe profile for the precipitate: a shallow mound from radius 0 up to 0.34 at
            // height 0.2. HwPaintTube stretches it vertically by pptAmt.
            tube.ppt = Solid(tube.v.g, "CaCO3 Precipitate",
               Persist<Mesh>("mesh_tube_ppt", () => Lathe("TubePpt", new Vector2[]
               {
                  new Vector2(0f, 0.04f), new Vector2(0.2f, 0.07f), new Vector2(0.33f, 0.16f),
                  new Vector2(0.34f, 0.2f), new Vector2(0f, 0.2f)
               }, 32)),
               pptMat, Vector3.zero, Vector3.one, Quaternion.identity, false).transform;

            // Bubbles rise from 0.2 above the tube base within radius 0.22 up to the water top;
            // rate stays 0 until the boil step raises it.
            tube.fizz = MakeFizz(tube.v.g, 18, 0.07f);
            tube.fizz.origin = new Vector3(0f, 0.2f, 0f);
            tube.fizz.radius = 0.22f;
            tube.fizz.top = top;
            _hwT[i] = tube;

            // Invisible pick targets 0.9 above each tube home. HwClick tests screen hits against
            // these and not the tube meshes.
            _hwHot[i] = Node("Hot " + i, bench, false).transform;
            _hwHot[i].localPosition = tube.home + new Vector3(0f, 0.9f, 0f);
            Tag3D(bench, HwTag[i], Hex("e9ecef", 1f), 2.2f, tube.home + new Vector3(0f, 2.55f, -0.1f)).fontStyle = FontStyles.Bold;
         }

         // Single ring reused for all tubes; HwChoose moves it above the selected tube.
         _hwSel = Torus(bench, "Selected", 0.36f, 0.025f,
            Lit("hw_select_glow", Hex("ffd43b", 1f), 0.3f, 0f, Hex("ffd43b", 1f) * 0.9f),
            Vector3.zero, Quaternion.identity).transform;

         _hwFlame = Burner(bench, new Vector3(HwBoilAt.x, 0f, HwBoilAt.z));
         Transform stand = RetortStand(bench, new Vector3(HwBoilAt.x + 0.5f - 0.9f, 0f, HwBoilAt.z - 0.25f), 3.6f);
         Clamp(stand, HwBoilAt.y + 1.2f, 0.9f);
         Tag3D(bench, "ফোটানোর জায়গা", Hex("ced4da", 1f), 2.2f, new Vector3(HwBoilAt.x, 0.35f, HwBoilAt.z - 0.8f));

         Box(bench, "Back Shelf", Wood, new Vector3(-0.5f, 0.08f, 1.5f), new Vector3(6.4f, 0.16f, 0.8f));
         DropperBottle(bench, "Soap Solution", "সাবান পানি", Hex("fff3bf", 0.45f), new Vector3(-3.1f, 0.16f, 1.5f));
         ReagentBottle(bench, "Washing Soda", "Na₂CO₃", Hex("f8f9fa", 0.3f), new Vector3(-1.9f, 0.16f, 1.55f), 0.8f);
         Material soapMat = Lit("soap_bar", Hex("ffd8a8", 1f), 0.35f, 0f, Color.black);
         Solid(bench, "Soap Bar", BoxMesh, soapMat, new Vector3(-0.6f, 0.3f, 1.5f), new Vector3(0.7f, 0.25f, 0.42f), Quaternion.Euler(0f, 12f, 0f), false);
         Tag3D(bench, "সাবান", Hex("ced4da", 1f), 2f, new Vector3(-0.6f, 0.75f, 1.45f));

         // Eight pooled drops; each landing calls HwSoapLand, which counts it against the tube
         // selected at that moment.
         _hwDrops = MakeDrops(bench, 8, 0.045f);
         _hwDrops.land = HwSoapLand;
         Realize(bench);
      }

      /// <summary>
      /// Index 0 and 1 get their own tints and every other index falls through to the third colour.
      /// </summary>
      private static Color HwWater(int i)
      {
         switch (i)
         {
            case 1:
               return Hex("f3f6ee", 0.28f);
            case 0:
               return Hex("eef6ff", 0.22f);
         }
         return Hex("eef3f1", 0.3f);
      }

      private void HwClick(Vector2 pos)
      {
         // Pick returns a negative value when no hotspot is hit, so clicks on empty space do
         // nothing.
         int hit = Pick(pos, _hwHot);
         if (hit >= 0)
         {
            HwChoose(hit);
         }
      }

      /// <summary>
      /// Ignored while HwBusy, so the selection cannot change in the middle of a shake or boil that
      /// reads _hwPick or HwCur.
      /// </summary>
      private void HwChoose(int k)
      {
         if (HwBusy)
         {
            return;
         }
         _hwPick = k;
         MarkChoice(_hwPills, k);
         if (_hwSel)
         {
            _hwSel.localPosition = _hwT[k].home + new Vector3(0f, 1.32f, 0f);
         }
         HwUI();
      }

      /// <summary>
      /// Restores one tube to its starting sample: contents, position, rotation and bubbles. Tube 0
      /// gets no hardness and the others 6 units, which is also the soap dose HwShakeResult needs
      /// before foam appears.
      /// </summary>
      private void HwFillTube(int i)
      {
         HwTube tube = _hwT[i];
         tube.hard = i == 0 ? 0f : 6f;
         tube.soap = 0;
         tube.foamAmt = tube.scumAmt = tube.pptAmt = 0f;
         tube.boiled = tube.soda = false;
         tube.v.g.localPosition = tube.home;
         tube.v.g.localRotation = Quaternion.identity;
         ClearFizz(tube.fizz);
         HwPaintTube(tube, true);
      }

      /// <summary>
      /// Shown foam and scum lag behind their target amounts. UpdateHw eases them each frame, and
      /// snap = true jumps straight to the target. The precipitate has no lagging value and always
      /// draws pptAmt directly. Each layer hides below 0.02. The foam and precipitate height scales
      /// are floored at 0.05 so a visible layer never collapses flat. Scum scales from 0.4 to 1 as
      /// its amount goes from 0 to 1.
      /// </summary>
      private void HwPaintTube(HwTube t, bool snap)
      {
         if (snap)
         {
            t.foamShow = t.foamAmt;
            t.scumShow = t.scumAmt;
         }
         t.foam.gameObject.SetActive(t.foamShow > 0.02f);
         t.foam.localScale = new Vector3(1f, Mathf.Max(0.05f, t.foamShow), 1f);
         t.scum.gameObject.SetActive(t.scumShow > 0.02f);
         t.scum.localScale = Vector3.one * Mathf.Lerp(0.4f, 1f, t.scumShow);
         t.ppt.gameObject.SetActive(t.pptAmt > 0.02f);
         t.ppt.localScale = new Vector3(1f, Mathf.Max(0.05f, t.pptAmt), 1f);
      }

      /// <summary>
      /// Sets the whole station back to its starting state. It clears the quiz flags, refills all
      /// three tubes, blanks result columns 1-3 of each table row (column 0 holds the sample name),
      /// turns the flame off, drops pending drips, selects tube 1 and restarts the question flow.
      /// </summary>
      private void ResetHw()
      {
         _hwBoilStage = 0;
         _hwShakeK = -1;
         _hwScumSeen = _hwBoilFoam = _hwSodaFoam = false;
         for (int i = 0; i < 3; i++)
         {
            HwFillTube(i);
         }
         for (int row = 0; row < _hwRows.Count; row++)
         {
            for (int col = 1; col < 4; col++)
            {
               SetText(_hwRows[row][col], "–");
            }
         }
         if (_hwFlame != null)
         {
            _hwFlame.target = 0f;
         }
         ClearDrops(_hwDrops);
         HideResult();
         HwChoose(1);
         SetExtents(5.1f, 3.1f);
         SetTitle(AcidContent.PartLabels[4], Color.white);
         Note(_hwMsg, "তিনটি টেস্টটিউবে তিন রকম পানি। একটি বেছে কয়েক ফোঁটা সাবান পানি দিয়ে ঝাঁকান।", 0);
         QRestart(_hwQ);
         HwUI();
      }

      /// <summary>
      /// Aims two drops at the selected tube: they fall from 0.4 above its mouth (2.1 above its
      /// base) and stop at 0.7152 above its base. The count changes only when the drops land, in
      /// HwSoapLand.
      /// </summary>
      private void HwSoap()
      {
         if (HwBusy)
         {
            return;
         }
         HwTube tube = HwCur;
         Vector3 mouth = tube.v.g.localPosition + new Vector3(0f, 2.1000001f, 0f);
         _hwDrops.from = mouth + new Vector3(0f, 0.4f, 0f);
         _hwDrops.floor = tube.v.g.localPosition.y + 0.71520007f;
         DropOne(_hwDrops, Hex("fff3bf", 0.7f));
         DropOne(_hwDrops, Hex("fff3bf", 0.7f));
      }

      /// <summary>
      /// Runs once per landed drop. In a hard tube, the surface scum grows with soap / 12 up to a
      /// cap of 0.35 and never shrinks here: 2 drops give 0.167, and the cap is reached after 4.2
      /// drops.
      /// </summary>
      private void HwSoapLand()
      {
         HwTube tube = HwCur;
         tube.soap++;
         if (tube.hard > 0f)
         {
            tube.scumAmt = Mathf.Max(tube.scumAmt, Mathf.Min(0.35f, tube.soap / 12f));
         }
         Note(_hwMsg, HwNames[_hwPick] + "-তে মোট " + AcidContent.Bn(tube.soap) + " ফোঁটা সাবান পানি। এবার ঝাঁকান।", 0);
         HwUI();
      }

      /// <summary>
      /// Shaking with no soap only shows a warning. Otherwise it records which tube shakes and
      /// resets the timer, and UpdateHw plays the 1.3 s wobble before calling HwShakeResult.
      /// </summary>
      private void HwShake()
      {
         if (HwBusy)
         {
            return;
         }
         if (HwCur.soap == 0)
         {
            Note(_hwMsg, "আগে কয়েক ফোঁটা সাবান পানি দিন, তারপর ঝাঁকান।", 2);
            return;
         }
         _hwShakeK = _hwPick;
         _hwShakeT = 0f;
         HwUI();
      }

      /// <summary>
      /// Judges the shaken tube by soap drops minus hardness units. spare &lt;= 0 means the ions
      /// consumed all the soap. Example: tube 1 with 2 drops gives spare -4, no foam, and scum 0.4
      /// + 2/8 = 0.65. Tube 0 with 2 drops gives spare 2 and foam 0.35 + 2/4 = 0.85.
      /// </summary>
      private void HwShakeResult()
      {
         int k = _hwShakeK;
         HwTube tube = _hwT[k];
         float spare = tube.soap - tube.hard;
         if (spare <= 0f)
         {
            tube.foamAmt = 0f;
            tube.scumAmt = Mathf.Clamp01(0.4f + tube.soap / 8f);
            // This flag is what the first quiz question checks.
            _hwScumSeen = true;
            SetText(_hwRows[k][1], "<color=#ADB5BD>ময়লা তলানি</color>");
            ShowResult("<b>ফেনা হলো না!</b> সাবান Ca<sup>2+</sup>/Mg<sup>2+</sup>-এর সাথে বিক্রিয়া করে অদ্রবণীয় সাদা <b>ময়লা (স্কাম)</b> হয়ে ভাসছে। 2C<sub>17</sub>H<sub>35</sub>COONa + Ca<sup>2+</sup> → (C<sub>17</sub>H<sub>35</sub>COO)<sub>2</sub>Ca↓ + 2Na<sup>+</sup>", 2);
            return;
         }
         // Foam also appears in an untreated hard tube once drops exceed 6. Eight drops give spare
         // 2 and foam 0.85, and that path reaches the final message branch below.
         tube.foamAmt = Mathf.Clamp01(0.35f + spare / 4f);
         bool hardSample = k > 0;
         // Table columns are 1 soap, 2 boiled, 3 soda. A tube that was both boiled and
         // soda-treated is logged under boiled.
         int column = tube.boiled ? 2 : tube.soda ? 3 : 1;
         SetText(_hwRows[k][column], "<color=#8CE99A>প্রচুর ফেনা</color>");
         // These flags feed the second and third quiz checks and are only set by foam in the
         // matching tube: boiled tube 1 and soda-treated tube 2.
         if (k == 1 && tube.boiled)
         {
            _hwBoilFoam = true;
         }
         if (k == 2 && tube.soda)
         {
            _hwSodaFoam = true;
         }
         if (!hardSample)
         {
            ShowResult("<b>প্রচুর ফেনা!</b> বৃষ্টির পানি মৃদু, এতে Ca<sup>2+</sup>/Mg<sup>2+</sup> প্রায় নেই, তাই অল্প সাবানেই ফেনা হয়।", 1);
         }
         else if (tube.soda)
         {
            ShowResult("<b>এবার ফেনা হলো!</b> ধোয়ার সোডা Ca<sup>2+</sup>/Mg<sup>2+</sup>-কে কার্বনেট তলানি করে সরিয়েছে, পানি এখন মৃদু।", 1);
         }
         else if (tube.boiled)
         {
            ShowResult("<b>ফোটানোর পর ফেনা হলো!</b> বাইকার্বনেট ভেঙে CaCO<sub>3</sub> তলানি পড়েছে, অস্থায়ী খরতা চলে গেছে।", 1);
         }
         else
         {
            ShowResult("অনেক বেশি সাবান খরচ করে তবে ফেনা হলো। খর পানিতে সাবান অপচয় হয়।", 2);
         }
         // The celebration effect plays only when a hard sample foams after treatment. It is
         // placed in the parent space by adding HwOff to the bench-local tube position.
         if (hardSample && (tube.boiled || tube.soda))
         {
            Celebrate(HwOff + tube.v.g.localPosition + new Vector3(0f, 2.2f, 0f));
         }
      }

      /// <summary>
      /// Starts the three-stage boil: carry to the burner, heat, carry back. Soap, foam and scum
      /// are wiped first so the boiled sample is tested fresh.
      /// </summary>
      private void HwBoil()
      {
         if (HwBusy)
         {
            return;
         }
         _hwBoilStage = 1;
         _hwBoilT = 0f;
         HwTube tube = HwCur;
         tube.soap = 0;
         tube.foamAmt = tube.scumAmt = 0f;
         HwPaintTube(tube, true);
         Note(_hwMsg, HwNames[_hwPick] + " নতুন করে বার্নারে ফোটানো হচ্ছে।", 0);
         HwUI();
      }

      /// <summary>
      /// Called by UpdateHw at the end of heating. Every tube is marked boiled, but only tube 1
      /// loses its hardness and gets a full precipitate; tube 2 stays at 6 and tube 0 is already 0.
      /// </summary>
      private void HwBoilDone()
      {
         int k = _hwPick;
         HwTube tube = _hwT[k];
         tube.boiled = true;
         if (k == 1)
         {
            tube.hard = 0f;
            tube.pptAmt = 1f;
            SetText(_hwRows[k][2], "সাদা তলানি");
            ShowResult("ফোটানোর ফলে <b>সাদা তলানি</b> পড়ল: Ca(HCO<sub>3</sub>)<sub>2</sub> → CaCO<sub>3</sub>↓ + H<sub>2</sub>O + CO<sub>2</sub>↑. এবার সাবান দিয়ে ঝাঁকিয়ে দেখুন।", 1);
         }
         else if (k == 2)
         {
            // The hardness value of tube 2 is left untouched, so a later shake still needs more
            // than 6 drops to foam.
            SetText(_hwRows[k][2], "<color=#FF8787>খর রয়ে গেল</color>");
            ShowResult("ফোটালেও তলানি পড়ল না। সালফেট ও ক্লোরাইড তাপে ভাঙে না, তাই এটি <b>স্থায়ী খরতা</b>। ধোয়ার সোডা দিয়ে দেখুন।", 2);
         }
         else
         {
            SetText(_hwRows[k][2], "মৃদুই");
            ShowResult("বৃষ্টির পানি আগেই মৃদু, ফোটালে কিছু বদলায় না।", 0);
         }
         HwPaintTube(tube, true);
      }

      /// <summary>
      /// Drops eight white particles down into the selected tube and marks it soda-treated. Soap
      /// and foam are reset, and any remaining hardness is cleared, leaving at least 0.9
      /// precipitate. Tube 1 after boiling already has hardness 0, so soda then takes the no-change
      /// branch.
      /// </summary>
      private void HwSoda()
      {
         if (HwBusy)
         {
            return;
         }
         int k = _hwPick;
         HwTube tube = _hwT[k];
         // Offset by HwOff, unlike the bench-local mouth in HwSoap, because PuffAt is given
         // positions outside the bench's local space.
         Vector3 mouth = HwOff + tube.v.g.localPosition + new Vector3(0f, 2.1000001f, 0f);
         for (int i = 0; i < 8; i++)
         {
            PuffAt(mouth + new Vector3(0f, 0.25f, 0f),
               new Vector3(Rnd(-0.08f, 0.08f), -Rnd(0.3f, 0.6f), Rnd(-0.08f, 0.08f)),
               Hex("f8f9fa", 0.8f), 0.05f, 0.7f, 0.97f, 0.6f);
         }
         tube.soda = true;
         tube.soap = 0;
         tube.foamAmt = tube.scumAmt = 0f;
         if (tube.hard > 0f)
         {
            tube.hard = 0f;
            tube.pptAmt = Mathf.Max(tube.pptAmt, 0.9f);
            SetText(_hwRows[k][3], "সাদা তলানি");
            // Tube 2 is shown the sulfate reaction and any other hard tube the bicarbonate one.
            ShowResult("Na<sub>2</sub>CO<sub>3</sub> দিতেই সাদা তলানি: "
               + (k == 2
                  ? "CaSO<sub>4</sub> + Na<sub>2</sub>CO<sub>3</sub> → CaCO<sub>3</sub>↓ + Na<sub>2</sub>SO<sub>4</sub>"
                  : "Ca(HCO<sub>3</sub>)<sub>2</sub> + Na<sub>2</sub>CO<sub>3</sub> → CaCO<sub>3</sub>↓ + 2NaHCO<sub>3</sub>")
               + ". এবার সাবান দিয়ে ঝাঁকান।", 1);
         }
         else
         {
            SetText(_hwRows[k][3], "পরিবর্তন নেই");
            ShowResult("এই পানিতে Ca<sup>2+</sup>/Mg<sup>2+</sup> নেই, তাই সোডা দিলে তলানি পড়ে না।", 0);
         }
         HwPaintTube(tube, true);
         HwUI();
      }

      /// <summary>
      /// Per-frame driver. It does nothing until BuildHwStage has created _hwRoot. It then ticks
      /// the quiz, drops and flame, eases every tube's visuals, and advances the shake and boil
      /// state machines. Finally it refreshes the live readout for the selected tube.
      /// </summary>
      private void UpdateHw(float dt)
      {
         if (!_hwRoot)
         {
            return;
         }
         QTick(_hwQ, dt);
         StepDrops(_hwDrops, dt);
         StepFlame(_hwFlame, dt, _clock);
         for (int i = 0; i < 3; i++)
         {
            HwTube tube = _hwT[i];
            if (tube != null)
            {
               StepFizz(tube.fizz, dt);
               // Visuals approach their targets at 0.8 units per second, so foam going from 0 to
               // 0.85 takes about 1.06 s.
               tube.foamShow = Mathf.MoveTowards(tube.foamShow, tube.foamAmt, dt * 0.8f);
               tube.scumShow = Mathf.MoveTowards(tube.scumShow, tube.scumAmt, dt * 0.8f);
               HwPaintTube(tube, false);
            }
         }

         if (_hwShakeK >= 0)
         {
            _hwShakeT += dt;
            HwTube shaken = _hwT[_hwShakeK];
            // Wobble of up to ±14° at 28 rad/s plus a bounce of up to 0.25 at 14 rad/s. Both fade
            // linearly to zero over 1.3 s, so the tube is nearly still when it snaps home.
            float fade = 1f - Mathf.Clamp01(_hwShakeT / 1.3f);
            shaken.v.g.localRotation = Quaternion.Euler(0f, 0f, Mathf.Sin(_hwShakeT * 28f) * 14f * fade);
            shaken.v.g.localPosition = shaken.home + new Vector3(0f, Mathf.Abs(Mathf.Sin(_hwShakeT * 14f)) * 0.25f * fade, 0f);
            if (_hwShakeT >= 1.3f)
            {
               shaken.v.g.localRotation = Quaternion.identity;
               shaken.v.g.localPosition = shaken.home;
               HwShakeResult();
               // Cleared only after HwShakeResult, which reads _hwShakeK for the tube index.
               _hwShakeK = -1;
               HwUI();
            }
         }

         // _hwBoilStage: 0 idle, 1 carrying to the burner, 2 heating, 3 carrying back. It works on
         // HwCur, which stays fixed because HwChoose is blocked while busy.
         if (_hwBoilStage > 0)
         {
            HwTube boiling = HwCur;
            _hwBoilT += dt;
            if (_hwBoilStage == 1)
            {
               float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_hwBoilT / 1f));
               // Eased 1 s move from home to HwBoilAt, lifted by sin(pi t) so the path arcs up to
               // 1.2 units at its midpoint.
               boiling.v.g.localPosition = Vector3.Lerp(boiling.home, HwBoilAt, t) + Vector3.up * Mathf.Sin(t * Mathf.PI) * 1.2f;
               if (t >= 1f)
               {
                  _hwBoilStage = 2;
                  _hwBoilT = 0f;
                  _hwFlame.target = 1f;
               }
            }
            else if (_hwBoilStage == 2)
            {
               // Bubbles start after 0.8 s of heating. Only tube 1 grows a precipitate, linearly
               // from 0 at 0.8 s to full at 3.0 s. Heating ends at 3.2 s.
               boiling.fizz.rate = _hwBoilT > 0.8f ? 22f : 0f;
               if (_hwPick == 1)
               {
                  boiling.pptAmt = Mathf.Clamp01((_hwBoilT - 0.8f) / 2.2f);
               }
               HwPaintTube(boiling, false);
               if (_hwBoilT >= 3.2f)
               {
                  _hwBoilStage = 3;
                  _hwBoilT = 0f;
                  _hwFlame.target = 0f;
                  boiling.fizz.rate = 0f;
                  HwBoilDone();
               }
            }
            else
            {
               // The same eased 1.2-high arc in reverse. The stage returns to 0 only once the tube
               // is home, and then the bubbles are cleared.
               float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_hwBoilT / 1f));
               boiling.v.g.localPosition = Vector3.Lerp(HwBoilAt, boiling.home, t) + Vector3.up * Mathf.Sin(t * Mathf.PI) * 1.2f;
               if (t >= 1f)
               {
                  _hwBoilStage = 0;
                  ClearFizz(boiling.fizz);
                  HwUI();
               }
            }
         }

         HwTube current = HwCur;
         if (current != null)
         {
            // The ion meter reads hard / 6, so it shows full for an untreated hard tube and empty
            // once treated. The soap meter fills at 10 drops.
            SetMeter(_hwMIon, current.hard / 6f, current.hard > 0f ? "বেশি" : "নেই");
            SetMeter(_hwMSoap, Mathf.Clamp01(current.soap / 10f), AcidContent.Bn(current.soap) + " ফোঁটা");
            // The sample type and salt line are kept for tube 0 and for hard tubes. A hard tube
            // that has been softened shows replacement wording instead.
            SetText(_hwNow, "<b>" + HwNames[_hwPick] + "</b> · "
               + (current.hard > 0f ? HwKind[_hwPick] : _hwPick == 0 ? HwKind[0] : "এখন মৃদু")
               + "\nদ্রবীভূত লবণ: "
               + (current.hard > 0f || _hwPick == 0 ? HwSalt[_hwPick] : "তলানি হয়ে সরে গেছে"));
         }
      }

      /// <summary>
      /// Refreshes all five action buttons with the busy flag and shows them in the action dock.
      /// While the quiz is still running, its own guidance wins. After that, a three-step guide
      /// points to the soap button until the selected tube has soap and to the shake button after.
      /// </summary>
      private void HwUI()
      {
         bool busy = HwBusy;
         ButtonState(_hwSoapBtn, false, busy);
         ButtonState(_hwShakeBtn, false, busy);
         ButtonState(_hwBoilBtn, false, busy);
         ButtonState(_hwSodaBtn, false, busy);
         ButtonState(_hwFresh, false, busy);
         ShowActions(new Pill[] { _hwSoapBtn, _hwShakeBtn, _hwBoilBtn, _hwSodaBtn, _hwFresh });
         if (_hwQ != null && !_hwQ.Over)
         {
            QGuide(_hwQ);
         }
         else
         {
            HwTube tube = HwCur;
            bool noSoap = tube == null || tube.soap == 0;
            Guide(new string[] { "সাবান পানি দিন", "ঝাঁকিয়ে ফেনা দেখুন", "ফুটিয়ে বা সোডা দিয়ে খরতা দূর করুন" }, noSoap ? 0 : 1);
            PointAll(new Pill[] { noSoap ? _hwSoapBtn : _hwShakeBtn }, null);
         }
         UpdateBadge();
      }

      /// <summary>
      /// Returns an empty badge before the tubes exist. Otherwise it reports the selected sample,
      /// whether it is still hard, and its drop count.
      /// </summary>
      private string HwBadge()
      {
         HwTube tube = HwCur;
         if (tube == null)
         {
            return "";
         }
         return HwNames[_hwPick] + " · " + (tube.hard > 0f ? HwKind[_hwPick] : "মৃদু") + " · সাবান " + AcidContent.Bn(tube.soap) + " ফোঁটা";
      }

      /// <summary>
      /// Builds this part's control panel and registers it as control root 4. The sample choices
      /// route to HwChoose and quiz answers to QPick. The fresh-sample button refills only the
      /// selected tube.
      /// </summary>
      private void BuildHwControls(Transform content)
      {
         RectTransform panel = VBox(content, 10f, "Hard Water Panel");
         _hwPills = Choices(panel, "কোন পানি পরীক্ষা করবেন", HwNames, 15f, HwChoose, out _hwBox);
         _hwAsk = MakeAsk(panel, "Hard Water Ask", 3, k => QPick(_hwQ, k));
         NoteCard(panel, out _hwMsg);
         Pause(panel);
         _hwSoapBtn = ActionButton("সাবান পানি দিন", HwSoap);
         _hwShakeBtn = ActionButton("ঝাঁকান", HwShake);
         _hwBoilBtn = ActionButton("ফোটান", HwBoil);
         _hwSodaBtn = ActionButton("ধোয়ার সোডা দিন", HwSoda);
         _hwFresh = ActionButton("নতুন নমুনা", () =>
         {
            HwFillTube(_hwPick);
            HideResult();
            HwUI();
         });
         _ctrlRoots[4] = panel.gameObject;
      }

      /// <summary>
      /// Builds info pane 4: an explanation, the live readout and meters written by UpdateHw, and
      /// the results table. Each of its three rows is added to _hwRows in tube order, so a row
      /// index equals a tube index. The quiz flow closes the pane.
      /// </summary>
      private void BuildHwInfo(Transform content)
      {
         RectTransform pane = VBox(content, 12f, "Hard Water Info");
         InfoHeader(pane, "৯.৫ · Hard water", AcidContent.PartTags[4], "খর পানিতে সাবান কেন ফেনা দেয় না");
         RectTransform body = InfoBlock(pane, "Body");
         InfoText(body, "পানিতে Ca<sup>2+</sup> ও Mg<sup>2+</sup> আয়ন দ্রবীভূত থাকলে তাকে <b>খর পানি</b> বলে। সাবান এই আয়নের সাথে বিক্রিয়া করে অদ্রবণীয় সাদা <b>গাদ (স্কাম)</b> তৈরি করে, তাই সাবান নষ্ট হয়, ফেনা হয় না।", 16f, CInk, "Body");

         RectTransform live = Block(pane, "Live", "বেছে নেওয়া টেস্টটিউব");
         _hwNow = InfoText(live, "", 15f, CInk, "Now");
         _hwMIon = MakeMeter(live, "Ca<sup>2+</sup>/Mg<sup>2+</sup>", Hex("ffa94d", 1f));
         _hwMSoap = MakeMeter(live, "সাবান", Hex("ffe066", 1f));

         RectTransform results = Block(pane, "Results", "ফলাফলের খাতা");
         List<TextMeshProUGUI> header;
         GridRow(results, new string[] { "পানি", "সাবানে", "ফোটালে", "সোডায়" }, true, out header);
         for (int i = 0; i < 3; i++)
         {
            List<TextMeshProUGUI> row;
            GridRow(results, new string[] { HwNames[i], "–", "–", "–" }, false, out row);
            _hwRows.Add(row);
         }

         RectTransform kinds = Block(pane, "Kinds", "খরতার ধরন");
         InfoText(kinds, "<b>অস্থায়ী খরতা:</b> Ca(HCO<sub>3</sub>)<sub>2</sub> বা Mg(HCO<sub>3</sub>)<sub>2</sub> থেকে। <b>ফোটালে</b> CaCO<sub>3</sub> তলানি পড়ে, খরতা চলে যায়।\n<b>স্থায়ী খরতা:</b> CaSO<sub>4</sub>, MgCl<sub>2</sub> থেকে। ফোটালে যায় না, <b>কাপড় কাচা সোডা (Na<sub>2</sub>CO<sub>3</sub>)</b> দিলে Ca<sup>2+</sup> তলানি হয়ে সরে যায়।", 15f, CInk, "Body");
         Memo(pane);

         // Each question's chk polls a flag set in HwShakeResult (_hwScumSeen, _hwBoilFoam,
         // _hwSodaFoam). dock picks the next useful button from the current tube's state, and
         // panel highlights the sample choice the task needs.
         _hwQ = NewFlow(_hwAsk, _hwMsg, "খর পানির তিনটি প্রশ্ন শেষ! অন্য পানির নমুনা নিয়ে নিজে মিলিয়ে দেখুন।", HwUI, new Qs[]
         {
            new Qs
            {
               q = "নলকূপের খর পানিতে সাবান দিয়ে ঝাঁকালে কী দেখবেন?",
               o = new string[] { "ফেনা কম, সাদা ময়লা ভাসে", "প্রচুর ফেনা হয়", "পানি লাল হয়ে যায়" },
               c = 0,
               how = "নলকূপের পানি বেছে ২ বার সাবান দিন, তারপর ঝাঁকান।",
               chk = () => _hwScumSeen,
               dock = () => new Pill[] { HwCur != null && HwCur.soap > 0 ? _hwShakeBtn : _hwSoapBtn },
               panel = () => new RectTransform[] { ChoiceAt(_hwPills, 1) },
               ex = "সাবানের অণু Ca<sup>2+</sup> ও Mg<sup>2+</sup>-এর সাথে যুক্ত হয়ে অদ্রবণীয় ক্যালসিয়াম স্টিয়ারেট বানায়। সাবান এভাবে নষ্ট হয়, ফেনা হয় না।"
            },
            new Qs
            {
               q = "কোন খরতা শুধু ফোটালেই দূর হয়?",
               o = new string[] { "অস্থায়ী খরতা", "স্থায়ী খরতা", "দুটোই" },
               c = 0,
               how = "নলকূপের পানি ফোটান, তারপর সাবান দিয়ে ঝাঁকান।",
               chk = () => _hwBoilFoam,
               dock = () => new Pill[] { HwCur != null && HwCur.boiled ? (HwCur.soap > 0 ? _hwShakeBtn : _hwSoapBtn) : _hwBoilBtn },
               panel = () => new RectTransform[] { ChoiceAt(_hwPills, 1) },
               ex = "অস্থায়ী খরতার কারণ বাইকার্বনেট। তাপে এটি ভেঙে অদ্রবণীয় CaCO<sub>3</sub> হয়ে তলায় পড়ে, তাই পানি মৃদু হয়ে যায়।"
            },
            new Qs
            {
               q = "লোনা কূপের স্থায়ী খরতা দূর করতে কী দেবেন?",
               o = new string[] { "ধোয়ার সোডা (Na<sub>2</sub>CO<sub>3</sub>)", "শুধু ফোটানো", "আরও লবণ" },
               c = 0,
               how = "লোনা কূপের পানি বেছে ধোয়ার সোডা দিন, তারপর সাবান দিয়ে ঝাঁকান।",
               chk = () => _hwSodaFoam,
               dock = () => new Pill[] { HwCur != null && HwCur.soda ? (HwCur.soap > 0 ? _hwShakeBtn : _hwSoapBtn) : _hwSodaBtn },
               panel = () => new RectTransform[] { ChoiceAt(_hwPills, 2) },
               ex = "সালফেট ও ক্লোরাইড তাপে ভাঙে না। Na<sub>2</sub>CO<sub>3</sub> দিলে Ca<sup>2+</sup>/Mg<sup>2+</sup> কার্বনেট হয়ে তলানি পড়ে, পানি মৃদু হয়।"
            }
         });
         _panes[4] = pane.gameObject;
      }

      /// <summary>
      /// Returns a fixed tint for indices 0 to 3 and a shared fallback tint for any other value.
      /// </summary>
      private static Color IdBase(int s)
      {
         switch (s)
         {
            case 0:
               return Hex("fff3bf", 0.55f);
            case 1:
               return Hex("fff9db", 0.35f);
            case 2:
               return Hex("e7f5ff", 0.22f);
            case 3:
               return Hex("f8f9fa", 0.72f);
            default:
               return Hex("f1f3f5", 0.42f);
         }
      }
   }
}
