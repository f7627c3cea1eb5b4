/*
 * Builds the periodic table screen's controls from code and wires their input: slider rows,
 * element and series tiles, header cells, legend entries and the detail panel with its shell
 * diagram. Each builder looks up or creates its objects but applies layout and styling only while
 * _fresh is true. Reference fields, lists and event hooks are filled on every pass. Clicks, hovers
 * and the setters write shared state (_pxSel, _pxHov, _pxCat, _pxHlP/_pxHlG, _pxMode, _pxT, _pxYr,
 * _pxFound) and then call PxPaint to redraw from it. The static helpers at the end handle
 * rounding, number formatting and which state an element is in at a temperature.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    /// <summary>Runtime Periodic Table scene builder and interactions.</summary>
    public partial class TableLab : MonoBehaviour
    {
        /// <summary>
        /// Builds one labelled slider row with a live value text and one button per entry in quick;
        /// the slider and value text come back through out parameters so the caller can keep them.
        /// An empty quick array gives a row with no preset buttons.
        /// </summary>
        private RectTransform BuildPxSlider(string nm, string label, float min, float max, string[] quick, out Slider s, out TextMeshProUGUI value, UnityEngine.Events.UnityAction<float> change, Action<int> pick)
        {
            RectTransform row = this.HBox(this._px, 12f, TextAnchor.MiddleLeft, nm + " Row");
            // Values set inside this block are applied only when _fresh is true. The slider, value
            // text and button hookups below run on every pass.
            bool fresh = this._fresh;
            Image bg = Get<Image>(row.gameObject);
            if (fresh)
            {
                PxAt(row, 0f, 1f, 1f, 1f, 14f, -112f, -14f, -62f);
                HorizontalLayoutGroup layout = row.GetComponent<HorizontalLayoutGroup>();
                layout.padding = new RectOffset(14, 10, 4, 4);
                layout.childControlHeight = true;
                layout.childForceExpandHeight = false;
                layout.childForceExpandWidth = false;
                bg.sprite = this.Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 3.2f;
                bg.color = PxPinkSoft;
                bg.raycastTarget = true;
            }
            this.PxText(row, label, 17f, PxLight, FontStyles.Normal, TextAlignmentOptions.Left, "Label", false);
            s = this.MakeSlider(row, "Slider", min, max, PxPink, change);
            Flex(s.gameObject, 1f);
            value = this.PxText(row, "", 19f, PxLight, FontStyles.Bold, TextAlignmentOptions.Left, "Value", false);
            LayoutElement width = Get<LayoutElement>(value.gameObject);
            // A fixed 110-unit width for the value text stops the slider from resizing as the
            // number's length changes.
            width.minWidth = (width.preferredWidth = 110f);
            for (int i = 0; i < quick.Length; i++)
            {
                // Copying i gives each button's delegate its own index. If the delegates captured
                // the loop variable, they would all read quick.Length once the loop ends, and pick
                // would get an index past the array.
                int preset = i;
                this.PxButton(row, quick[i], 15f, delegate
                {
                    pick(preset);
                });
            }
            return row;
        }

        /// <summary>
        /// Creates one grid cell. A positive z is a 1-based element number that indexes
        /// TableContent.Sym and Name at z - 1. z == -1 makes the "Lanthanide Cell" action tile and
        /// any other negative z makes the "Actinide Cell" one, using category slots 8 and 9. The
        /// tile is added to _pxTiles for painting.
        /// </summary>
        private void BuildPxTile(int z, int row, int col)
        {
            bool isAction = z < 0;
            TableLab.PxTile tile = new TableLab.PxTile
            {
                z = z,
                row = row,
                col = col,
                rt = UiRect(isAction ? ((z == -1) ? "Lanthanide Cell" : "Actinide Cell") : ("Tile " + TableContent.Sym[z - 1]), _pxGrid, true)
            };
            bool fresh = this._fresh;
            if (fresh)
            {
                PxPlace(tile.rt, row, col, 1, 1);
            }
            Image host = Get<Image>(tile.rt.gameObject);
            if (fresh)
            {
                host.sprite = null;
                host.color = PxClear;
                host.raycastTarget = true;
            }
            tile.cg = Get<CanvasGroup>(tile.rt.gameObject);
            tile.shadow = PxImage(tile.rt, "Shadow", new Color(0f, 0f, 0f, 0.3f), 8f, false);
            if (fresh) Stretch(tile.shadow.rectTransform, 1f, 1f, 1f, 1f);
            // Action tiles take their face colour directly from PxCatHex[8] or [9]. Element tiles
            // use the category that TableContent.Cat returns for z.
            tile.bg = PxImage(tile.rt, "Face", Hex(PxCatHex[isAction ? ((z == -1) ? 8 : 9) : TableContent.Cat(z)], 1f), 6f, false);
            tile.face = tile.bg.rectTransform;
            if (fresh)
            {
                Stretch(tile.face, 0f, 0f, 0f, 0f);
                AtomicGradient gradient = Get<AtomicGradient>(tile.bg.gameObject);
                gradient.topLight = 0.1f;
                gradient.bottomDark = 0.1f;
            }
            Image bevel = PxImage(tile.face, "Bevel", new Color(1f, 1f, 1f, 0.3f), 6f, false);
            if (fresh)
            {
                bevel.sprite = this.Bevel;
                Stretch(bevel.rectTransform, 0f, 0f, 0f, 0f);
            }
            Image gloss = PxImage(tile.face, "Gloss", new Color(1f, 1f, 1f, 0.07f), 6f, false);
            if (fresh) PxAt(gloss.rectTransform, 0f, 0.55f, 1f, 1f, 2f, 0f, -2f, -2f);
            // The RectMask2D on this child clips the 90×90 shine image to the tile face, so it
            // cannot spill onto neighbouring tiles. The shine starts fully transparent.
            RectTransform mask = UiRect("Shine Mask", tile.face, true);
            if (fresh) Stretch(mask, 0f, 0f, 0f, 0f);
            Get<RectMask2D>(mask.gameObject);
            tile.shine = PxImage(mask, "Shine", new Color(1f, 1f, 1f, 0f), 32f, false);
            if (fresh)
            {
                tile.shine.sprite = this.SoftDot;
                tile.shine.type = Image.Type.Simple;
                RectTransform shine = tile.shine.rectTransform;
                shine.anchorMax = (shine.anchorMin = new Vector2(0.5f, 0.5f));
                shine.sizeDelta = new Vector2(90f, 90f);
            }
            tile.edge = PxEdge(tile.face, Fade(Color.black, 0.2f), 6f, 0f);
            // Action tiles show only a range text and a category name. The number and value texts
            // (num, val) are assigned only for element tiles.
            if (isAction)
            {
                tile.sym = PxText(tile.face, (z == -1) ? "\u09eb\u09ed\u2013\u09ed\u09e7" : "\u09ee\u09ef\u2013\u09e7\u09e6\u09e9", 18f, PxInk, FontStyles.Bold, TextAlignmentOptions.Center, "Range", false);
                if (fresh) PxAt(tile.sym.rectTransform, 0f, 0.42f, 1f, 1f, 2f, 0f, -2f, -2f);
                tile.name = PxText(tile.face, TableContent.CatName[(z == -1) ? 8 : 9], 14f, PxInk, FontStyles.Normal, TextAlignmentOptions.Center, "Name", false);
                if (fresh) PxAt(tile.name.rectTransform, 0f, 0f, 1f, 0.45f, 2f, 2f, -2f, 0f);
            }
            else
            {
                tile.num = PxText(tile.face, TableContent.Bn(z), 15f, PxInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Number", false);
                if (fresh) PxAt(tile.num.rectTransform, 0f, 0.6f, 1f, 1f, 5f, 0f, -2f, -2f);
                tile.sym = PxText(tile.face, TableContent.Sym[z - 1], 31f, PxInk, FontStyles.Bold, TextAlignmentOptions.Center, "Symbol", false);
                if (fresh) PxAt(tile.sym.rectTransform, 0f, 0.4f, 1f, 0.88f, 0f, 0f, 0f, 0f);
                tile.name = PxText(tile.face, TableContent.Name[z - 1], 14f, PxInk, FontStyles.Normal, TextAlignmentOptions.Center, "Name", false);
                if (fresh) PxAt(tile.name.rectTransform, 0f, 0.2f, 1f, 0.42f, 2f, 0f, -2f, 0f);
                tile.val = PxText(tile.face, "", 14f, PxInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value", false);
                if (fresh) PxAt(tile.val.rectTransform, 0f, 0f, 1f, 0.22f, 2f, 2f, -2f, 0f);
            }
            PxAuto(tile.num, 8f);
            PxAuto(tile.sym, 12f);
            PxAuto(tile.name, 7f);
            PxAuto(tile.val, 7f);
            tile.sel = PxEdge(tile.face, PxLight, 8f, 3f);
            tile.goalBg = tile.bg.color;
            int id = z;
            // Clicking an element tile selects it. Clicking an action tile toggles _pxCat between
            // null and "c8" or "c9", so a second click on the same cell clears the filter.
            PxClick(tile.rt.gameObject, fresh, delegate
            {
                if (id > 0)
                {
                    this.PxPick(id);
                    return;
                }
                string key = "c" + ((id == -1) ? 8 : 9).ToString();
                this._pxCat = ((this._pxCat == key) ? null : key);
                this.PxPaint();
            });
            EventTrigger hover = Get<EventTrigger>(tile.rt.gameObject);
            // Clearing first keeps PointerEnter/PointerExit entries from piling up when the tile's
            // EventTrigger already holds some.
            hover.triggers.Clear();
            EventTrigger.Entry enter = new EventTrigger.Entry
            {
                eventID = EventTriggerType.PointerEnter
            };
            enter.callback.AddListener(delegate (BaseEventData _)
            {
                this._pxHov = id;
                // Moving the tile to last sibling draws it above its neighbours while it is
                // hovered. The detail panel switches only for real elements, not action cells.
                tile.rt.SetAsLastSibling();
                if (id > 0)
                {
                    this.PxDetail(id);
                }
            });
            hover.triggers.Add(enter);
            EventTrigger.Entry exit = new EventTrigger.Entry
            {
                eventID = EventTriggerType.PointerExit
            };
            exit.callback.AddListener(delegate (BaseEventData _)
            {
                // An exit from a tile that is no longer the hovered one does nothing. This keeps a
                // late exit event from wiping a newer hover. Otherwise the detail panel falls back
                // to the selected element _pxSel.
                if (this._pxHov != id)
                {
                    return;
                }
                this._pxHov = 0;
                this.PxDetail(this._pxSel);
            });
            hover.triggers.Add(exit);
            this._pxTiles.Add(tile);
        }

        /// <summary>
        /// Adds a clickable header cell to _pxGrid and records it in _pxHeads. With bottom set, the
        /// cell shrinks to a strip along the bottom edge of its grid slot.
        /// </summary>
        private void BuildPxHead(string nm, string text, Color c, int row, int col, bool bottom, UnityEngine.Events.UnityAction click)
        {
            Image head = PxImage(_pxGrid, nm, PxClear, 6f, true);
            bool fresh = _fresh;
            RectTransform r = head.rectTransform;
            if (fresh)
            {
                PxPlace(r, row, col, 1, 1);
                if (bottom)
                {
                    // Collapsing anchorMax.y onto anchorMin.y pins the top to the bottom anchor.
                    // The offset then makes the strip 22 units tall above the bottom offset.
                    r.anchorMax = new Vector2(r.anchorMax.x, r.anchorMin.y);
                    r.offsetMax = new Vector2(r.offsetMax.x, r.offsetMin.y + 22f);
                }
            }
            TextMeshProUGUI label = PxText(r, text, 18f, c, FontStyles.Bold, TextAlignmentOptions.Center, "Text", false);
            if (fresh)
            {
                Stretch(label.rectTransform, 0f, 0f, 0f, 0f);
            }
            PxClick(r.gameObject, fresh, click);
            _pxHeads.Add(head);
        }

        /// <summary>
        /// Builds one legend row (swatch plus label) and stores its parts in a PxLeg for later
        /// filling. Its key is not set here.
        /// </summary>
        private void BuildPxLeg(RectTransform parent, int i)
        {
            RectTransform row = HBox(parent, 6f, TextAnchor.MiddleLeft, "Legend " + i);
            bool fresh = _fresh;
            Image bg = Get<Image>(row.gameObject);
            if (fresh)
            {
                HorizontalLayoutGroup layout = row.GetComponent<HorizontalLayoutGroup>();
                layout.padding = new RectOffset(6, 8, 4, 4);
                layout.childForceExpandWidth = layout.childForceExpandHeight = false;
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                // 12 / 2.25 gives a sliced-sprite multiplier of about 5.33.
                bg.pixelsPerUnitMultiplier = 12f / 2.25f;
                bg.color = PxClear;
            }
            Image sw = PxImage(row, "Swatch", Color.white, 3f, false);
            if (fresh)
            {
                LayoutElement size = Get<LayoutElement>(sw.gameObject);
                size.minWidth = size.preferredWidth = size.minHeight = size.preferredHeight = 14f;
            }
            TextMeshProUGUI label = PxText(row, "", 15f, PxLight, FontStyles.Normal, TextAlignmentOptions.Left, "Label", false);
            TableLab.PxLeg leg = new TableLab.PxLeg
            {
                go = row.gameObject,
                bg = bg,
                sw = sw,
                label = label
            };
            PxClick(row.gameObject, fresh, delegate ()
            {
                // A legend row with no key ignores clicks. With a key it toggles _pxCat the same
                // way the series action tiles do.
                if (string.IsNullOrEmpty(leg.key)) return;
                this._pxCat = _pxCat == leg.key ? null : leg.key;
                this.PxPaint();
            });
            _pxLeg.Add(leg);
        }

        /// <summary>
        /// Builds the detail panel inside the grid. On the left is an enlarged tile (_pxBig), in
        /// the middle a 12-cell fact list, and on the right a card with a shell diagram and text.
        /// Every text and image it needs later is stored in a field or list.
        /// </summary>
        private void BuildPxDetail()
        {
            _pxDetail = UiRect("Detail", _pxGrid, true);
            if (_fresh)
            {
                PxPlace(_pxDetail, 1, 3, 3, 10);
                _pxDetail.offsetMin += new Vector2(6f, 24f);
                _pxDetail.offsetMax += new Vector2(-6f, -2f);
            }
            _pxDetailCg = Get<CanvasGroup>(_pxDetail.gameObject);
            _pxBig = PxImage(_pxDetail, "Big Tile", Color.white, 10f, false);
            RectTransform big = _pxBig.rectTransform;
            if (_fresh) Depth(_pxBig, 1);
            if (_fresh)
            {
                big.anchorMax = (big.anchorMin = new Vector2(0f, 1f));
                big.pivot = new Vector2(0f, 1f);
                big.anchoredPosition = Vector2.zero;
                big.sizeDelta = new Vector2(118f, 132f);
            }
            _pxBigNum = PxText(big, "", 18f, PxInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Number", false);
            if (_fresh) PxAt(_pxBigNum.rectTransform, 0f, 0.8f, 1f, 1f, 9f, 0f, -4f, -5f);
            _pxBigSym = PxText(big, "", 48f, PxInk, FontStyles.Bold, TextAlignmentOptions.Center, "Symbol", false);
            if (_fresh) PxAt(_pxBigSym.rectTransform, 0f, 0.42f, 1f, 0.86f, 0f, 0f, 0f, 0f);
            _pxBigBn = PxText(big, "", 17f, PxInk, FontStyles.Bold, TextAlignmentOptions.Center, "Name", false);
            if (_fresh) PxAt(_pxBigBn.rectTransform, 0f, 0.27f, 1f, 0.44f, 3f, 0f, -3f, 0f);
            _pxBigEn = PxText(big, "", 14f, PxInk, FontStyles.Normal, TextAlignmentOptions.Center, "English", false);
            if (_fresh) PxAt(_pxBigEn.rectTransform, 0f, 0.15f, 1f, 0.28f, 3f, 0f, -3f, 0f);
            _pxBigMass = PxText(big, "", 15f, PxInk, FontStyles.Normal, TextAlignmentOptions.Center, "Mass", false);
            if (_fresh) PxAt(_pxBigMass.rectTransform, 0f, 0f, 1f, 0.15f, 3f, 3f, -3f, 0f);
            RectTransform facts = UiRect("Facts", _pxDetail, true);
            if (_fresh) PxAt(facts, 0f, 0f, 1f, 1f, 134f, 0f, -312f, 0f);
            for (int k = 0; k < 12; k++)
            {
                // The facts are laid out as two columns of 27-unit rows, with column k % 2 and row
                // k / 2. For example, k = 5 gives cl = 1 and rw = 2: the right half, spanning y
                // -81 to -54 from the top, inset 10 on its left. Together with column 0's -10
                // right inset, this leaves a 20-unit gap between the columns.
                RectTransform row = UiRect("Fact " + k, facts, true);
                if (_fresh)
                {
                    int cl = k % 2, rw = k / 2;
                    row.anchorMin = new Vector2(cl * 0.5f, 1f);
                    row.anchorMax = new Vector2(cl * 0.5f + 0.5f, 1f);
                    row.pivot = new Vector2(0.5f, 1f);
                    row.offsetMin = new Vector2(cl == 0 ? 0f : 10f, -(rw + 1) * 27f);
                    row.offsetMax = new Vector2(cl == 0 ? -10f : 0f, -rw * 27f);
                }
                Image line = PxImage(row, "Line", PxLine, 1f, false);
                if (_fresh)
                {
                    line.sprite = null;
                    line.type = Image.Type.Simple;
                    PxAt(line.rectTransform, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f);
                }
                TextMeshProUGUI l = PxText(row, "", 15f, PxMuted, FontStyles.Normal, TextAlignmentOptions.Left, "Label", false);
                if (_fresh) PxAt(l.rectTransform, 0f, 0f, 0.5f, 1f, 0f, 0f, 0f, 0f);
                TextMeshProUGUI v = PxText(row, "", 15f, PxLight, FontStyles.Bold, TextAlignmentOptions.Right, "Value", false);
                if (_fresh) PxAt(v.rectTransform, 0.36f, 0f, 1f, 1f, 0f, 0f, 0f, 0f);
                PxAuto(l, 8f);
                PxAuto(v, 8f);
                // These two lines run even without _fresh and override the anchors set just above.
                // The label then ends and the value begins at 55% of the row width.
                l.rectTransform.anchorMax = new Vector2(0.55f, 1f);
                v.rectTransform.anchorMin = new Vector2(0.55f, 0f);
                _pxFactL.Add(l);
                _pxFactV.Add(v);
            }
            RectTransform atom = UiRect("Configuration", _pxDetail, true);
            if (_fresh)
            {
                atom.anchorMin = new Vector2(1f, 0f);
                atom.anchorMax = new Vector2(1f, 1f);
                atom.pivot = new Vector2(1f, 0.5f);
                atom.anchoredPosition = Vector2.zero;
                atom.sizeDelta = new Vector2(296f, 0f);
            }
            Image card = PxImage(atom, "Atom Card", Hex("161226", 1f), 14f, false);
            if (_fresh)
            {
                Stretch(card.rectTransform, 0f, 0f, 0f, 0f);
                Depth(card, 1);
                // The "Bevel" child is tinted only if it exists and carries an Image.
                Transform bevel = card.transform.Find("Bevel");
                if (bevel && bevel.GetComponent<Image>())
                {
                    bevel.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.18f);
                }
            }
            StrokeChild(card.rectTransform, Hex("3b3358", 1f), 14f);
            RectTransform visual = UiRect("Bohr", atom, true);
            if (_fresh)
            {
                visual.anchorMax = (visual.anchorMin = new Vector2(0f, 0.5f));
                visual.pivot = new Vector2(0f, 0.5f);
                visual.anchoredPosition = new Vector2(4f, 0f);
                visual.sizeDelta = new Vector2(136f, 136f);
            }
            // The back and front orbit planes get the same -18° tilt, so anything placed on either
            // lines up. Because the front plane is created after the nucleus, its children draw
            // over the nucleus and the back plane's children draw beneath it.
            _pxPlaneBack = UiRect("Orbits Back", visual, true);
            if (_fresh)
            {
                Stretch(_pxPlaneBack, 0f, 0f, 0f, 0f);
                _pxPlaneBack.localRotation = Quaternion.Euler(0f, 0f, -18f);
            }
            // One ring image is created per shell, seven in all, collected in _pxRings in shell
            // order.
            for (int i = 0; i < 7; i++)
            {
                RectTransform ring = UiRect("Shell " + (i + 1), _pxPlaneBack, true);
                bool fresh = _fresh;
                Image img = Get<Image>(ring.gameObject);
                if (fresh)
                {
                    ring.anchorMax = (ring.anchorMin = new Vector2(0.5f, 0.5f));
                    ring.pivot = new Vector2(0.5f, 0.5f);
                    ring.anchoredPosition = Vector2.zero;
                    img.sprite = StrokeSprite(1f);
                    img.type = Image.Type.Simple;
                    img.color = Hex("8f9cff", 0.55f);
                    img.raycastTarget = false;
                }
                _pxRings.Add(img);
            }
            Image glow = PxImage(visual, "Nucleus Glow", Hex("ff6b8a", 0.55f), 32f, false);
            if (_fresh)
            {
                glow.sprite = SoftDot;
                glow.type = Image.Type.Simple;
                RectTransform g = glow.rectTransform;
                g.anchorMax = (g.anchorMin = new Vector2(0.5f, 0.5f));
                g.sizeDelta = new Vector2(46f, 46f);
            }
            _pxNuc = PxImage(visual, "Nucleus", Hex("ff5c6c", 1f), 32f, false);
            if (_fresh)
            {
                _pxNuc.sprite = Sphere;
                _pxNuc.type = Image.Type.Simple;
                RectTransform nuc = _pxNuc.rectTransform;
                nuc.anchorMax = (nuc.anchorMin = new Vector2(0.5f, 0.5f));
                nuc.anchoredPosition = Vector2.zero;
            }
            _pxNucZ = PxText(_pxNuc.rectTransform, "", 9f, Color.white, FontStyles.Bold, TextAlignmentOptions.Center, "Z", false);
            if (_fresh) Stretch(_pxNucZ.rectTransform, -10f, 0f, -10f, 0f);
            _pxPlaneFront = UiRect("Orbits Front", visual, true);
            if (_fresh)
            {
                Stretch(_pxPlaneFront, 0f, 0f, 0f, 0f);
                _pxPlaneFront.localRotation = Quaternion.Euler(0f, 0f, -18f);
            }
            // Any objects named "Electron" left under the front plane are moved back to the back
            // plane, walking backwards so reparenting does not shift the indices still to visit.
            // This way all electron dots start on _pxPlaneBack.
            for (int i = _pxPlaneFront.childCount - 1; i >= 0; i--)
            {
                Transform child = _pxPlaneFront.GetChild(i);
                if (child.name == "Electron")
                {
                    child.SetParent(_pxPlaneBack, false);
                }
            }
            // 118 dots are created, one per possible electron up to element 118. _pxDotOrbit
            // receives a zero vector for each dot, so both lists share the same index.
            for (int i = 0; i < 118; i++)
            {
                Image dot = PxImage(_pxPlaneBack, "Electron", Color.white, 32f, false);
                if (_fresh)
                {
                    dot.sprite = Sphere;
                    dot.type = Image.Type.Simple;
                    RectTransform r = dot.rectTransform;
                    r.anchorMax = (r.anchorMin = new Vector2(0.5f, 0.5f));
                }
                _pxDots.Add(dot);
                _pxDotOrbit.Add(Vector3.zero);
            }
            RectTransform words = UiRect("Words", atom, true);
            if (_fresh) PxAt(words, 0f, 0f, 1f, 1f, 146f, 0f, -8f, -8f);
            TextMeshProUGUI subLabel = PxText(words, "শক্তিস্তরে ইলেকট্রন", 14f, PxMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Shells Label", false);
            if (_fresh) PxAt(subLabel.rectTransform, 0f, 1f, 1f, 1f, 0f, -22f, 0f, 0f);
            _pxShells = PxText(words, "", 17f, PxLight, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Shells", false);
            if (_fresh) PxAt(_pxShells.rectTransform, 0f, 1f, 1f, 1f, 0f, -46f, 0f, -22f);
            TextMeshProUGUI confLabel = PxText(words, "বিন্যাস", 14f, PxMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Configuration Label", false);
            if (_fresh) PxAt(confLabel.rectTransform, 0f, 1f, 1f, 1f, 0f, -72f, 0f, -50f);
            _pxConf = PxText(words, "", 15f, PxLight, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Configuration", true);
            if (_fresh) PxAt(_pxConf.rectTransform, 0f, 0f, 1f, 1f, 0f, 0f, 0f, -72f);
        }

        /// <summary>
        /// Switching to a different mode sets _pxWave; choosing the current mode again leaves it
        /// alone. Either way the category filter is cleared and the mode pills are restyled.
        /// </summary>
        private void PxSetMode(int m)
        {
            if (_pxMode != m)
            {
                _pxWave = true;
            }
            _pxMode = m;
            _pxCat = null;
            for (int i = 0; i < _pxModes.Count; i++)
            {
                PxPillOn(_pxModes[i], i == m);
            }
            string key2 = PxModeKey[m];
            // Only the "state" mode shows the temperature row and only "year" shows the year row.
            // Both of these modes push the grid's top offset from -64 to -120 to make room for the
            // row.
            bool temp = key2 == "state" || key2 == "year";
            if (_pxTempRow) _pxTempRow.gameObject.SetActive(key2 == "state");
            if (_pxYearRow) _pxYearRow.gameObject.SetActive(key2 == "year");
            if (_pxGrid) _pxGrid.offsetMax = new Vector2(_pxGrid.offsetMax.x, temp ? -120f : -64f);
            PxPaint();
        }
        /// <summary>
        /// Stores the temperature k and moves the slider without firing its change callback, which
        /// avoids re-entering this setter. The slider position is (k / 6000)^(1/2.2) × 1000,
        /// rounded. For example, 300 gives 0.05^0.4545 ≈ 0.256, so 256, and 6000 gives 1000.
        /// Negative k is clamped to 0.
        /// </summary>
        private void PxSetT(float k, bool paint = true)
        {
            _pxT = k;
            if (_pxTemp) _pxTemp.SetValueWithoutNotify(Mathf.Round(Mathf.Pow(Mathf.Max(0f, k) / 6000f, 1f / 2.2f) * 1000f));
            if (paint) PxPaint();
        }
        private void PxSetYear(int y, bool paint = true)
        {
            _pxYr = y;
            if (_pxYear) _pxYear.SetValueWithoutNotify(y);
            if (paint) PxPaint();
        }
        private void PxSetHL(int p, int g)
        {
            // Passing a positive value that is already highlighted clears both highlights.
            // Otherwise the new pair replaces the old one. For example, with _pxHlP = 3, (3, 0)
            // clears both, while (0, 5) sets _pxHlP = 0 and _pxHlG = 5.
            if ((p > 0 && p == _pxHlP) || (g > 0 && g == _pxHlG)) p = g = 0;
            _pxHlP = p;
            _pxHlG = g;
            PxPaint();
        }
        private void PxPick(int z)
        {
            _pxSel = z;
            // The matching tile is raised to last sibling so the selected tile draws on top.
            foreach (TableLab.PxTile t in _pxTiles)
            {
                if (t != null && t.z == z && t.rt)
                    t.rt.SetAsLastSibling();
            }
            PxPaint();
            UpdateBadge();
        }
        /// <summary>
        /// Searches all 118 elements for a query and selects the first match, which is the lowest
        /// matching number. An empty or null query sets _pxFound to null. A query with no match
        /// leaves an empty list and keeps _pxSel unchanged.
        /// </summary>
        private void PxFind(string raw)
        {
            string q = (raw ?? "").Trim();
            if (q.Length == 0)
            {
                _pxFound = null;
                PxPaint();
                return;
            }
            var asciiDigits = "";
            string lower = q.ToLowerInvariant();
            // Characters from U+09E6 to U+09EF are mapped to ASCII '0' to '9', so numbers typed in
            // either digit set compare the same way against z.ToString().
            foreach (char bd in lower)
            {
                asciiDigits += ((bd >= '\u09e6' && bd <= '\u09ef') ? ((char)('0' + (bd - '\u09e6'))) : bd).ToString();
            }
            _pxFound = new List<int>();
            for (int z = 1; z <= 118; z++)
            {
                string symLower = TableContent.Sym[z - 1].ToLowerInvariant();
                // The number and the symbol must match exactly, so "1" finds only element 1, not
                // 10 to 19. The English name matches by prefix on the converted lowercase text,
                // and TableContent.Name by prefix on the trimmed raw query. Symbol prefixes count
                // only for queries longer than one character, so a single letter does not match
                // every symbol starting with it.
                if (z.ToString() == asciiDigits || symLower == asciiDigits || TableData.EnName[z - 1].ToLowerInvariant().StartsWith(asciiDigits) || TableContent.Name[z - 1].StartsWith(q) || (asciiDigits.Length > 1 && symLower.StartsWith(asciiDigits)))
                {
                    _pxFound.Add(z);
                }
            }
            if (_pxFound.Count > 0) _pxSel = _pxFound[0];
            PxPaint();
        }
        // Science: kelvin temperature to whole Celsius temperature.
        private static float PxK2C(float k)
        {
            if (!float.IsNaN(k))
            {
                // Adding 0.5 before Floor rounds halves upward. For example, 300 K gives 26.85 +
                // 0.5 = 27.35, which floors to 27. NaN passes through unchanged.
                return Mathf.Floor(k - 273.15f + 0.5f);
            }
            return float.NaN;
        }
        /// <summary>
        /// Rounds v to d decimals with halves away from zero and always prints exactly d decimals
        /// in invariant culture. For example, 1.25f with d = 1 gives "1.3", and -2.5f with d = 0
        /// gives "-3". Math.Round throws ArgumentOutOfRangeException if d is outside 0 to 15.
        /// </summary>
        private static string PxFx(float v, int d)
        {
            double r = Math.Round(v, d, MidpointRounding.AwayFromZero);
            return r.ToString((d > 0) ? ("0." + new string('0', d)) : "0", CultureInfo.InvariantCulture);
        }
        private static string PxNum(float v)
        {
            // Prints up to three decimals and drops trailing zeros, in invariant culture, before
            // passing the text to TableContent.Bn. For example, 12.0107 becomes "12.011" and 4.0
            // becomes "4".
            return TableContent.Bn(((double)v).ToString("0.###", CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Returns a state code for element z at temperature T, compared against TableData.Melt and
        /// Boil in the same unit. The code is 0 below the melting point, 1 from melting up to
        /// boiling, 2 at or above boiling, and 3 when the data cannot decide. z must be 1 to the
        /// table length.
        /// </summary>
        private static int PxState(int z, float T)
        {
            float melt = TableData.Melt[z - 1];
            float boil = TableData.Boil[z - 1];
            bool hasMelt = !float.IsNaN(melt);
            bool hasBoil = !float.IsNaN(boil);
            // Element 2 never returns 0: below 4.22 it returns 1, otherwise 2. Elements 6 and 33
            // skip the middle state and go straight from 0 to 2 at their boil value.
            if (z == 2) return (T < 4.22f) ? 1 : 2;
            if (z == 6 || z == 33) return T < boil ? 0 : 2;
            if (!hasMelt && !hasBoil) return 3;
            if (hasMelt && T < melt) return 0;
            // With only a melting point, anything at or above it counts as 1. With only a boiling
            // point, anything below it gives 3, because the split between 0 and 1 is unknown.
            if (!hasBoil) return hasMelt ? 1 : 3;
            if (T < boil)
            {
                return hasMelt ? 1 : 3;
            }
            return 2;
        }
    }
}
