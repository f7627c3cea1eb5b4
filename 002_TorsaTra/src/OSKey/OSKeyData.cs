/*
 * Plain layout data for the keyboard. Each KeyBlueprint holds one key's legacy KeyCode, Input
 * System path, plain and shifted glyphs, label and grid placement in key units. A KeyBlock groups
 * the blueprints under a name and a starting column.
 */
using OSKey;
using UnityEngine;

namespace OSKey
{
    // ============================================================
    // Key data: declarative specs -> runtime block catalog
    // ============================================================

    public struct KeyBlueprint
    {
        public KeyCode keyCode;            // legacy Input fallback
        public string controlPath;         // Input System path, e.g. "<Keyboard>/q"
        public char plainGlyph;
        public char shiftedGlyph;
        public string displayLabel;
        /// <summary>
        /// Column, row and size are all measured in key units rather than pixels.
        /// </summary>
        public float column;
        public float row;
        /// <summary>
        /// Width and height default to one unit each.
        /// </summary>
        public float widthUnits;
        public float heightUnits;
        public bool isAccent;

        public KeyBlueprint(KeyCode keyCode, string controlPath,
                            char plainGlyph, char shiftedGlyph, string displayLabel,
                            float column, float row,
                            float widthUnits = 1f, float heightUnits = 1f, bool isAccent = false)
        {
            this.keyCode = keyCode;
            this.controlPath = controlPath;
            this.plainGlyph = plainGlyph;
            this.shiftedGlyph = shiftedGlyph;
            this.displayLabel = displayLabel;
            this.column = column;
            this.row = row;
            this.widthUnits = widthUnits;
            this.heightUnits = heightUnits;
            this.isAccent = isAccent;
        }
    }

    public class KeyBlock
    {
        public readonly string blockName;
        /// <summary>
        /// This column offset applies to the whole block.
        /// </summary>
        public readonly float originColumnUnits;
        /// <summary>
        /// The array is stored as given, not copied; readonly only stops the reference from being
        /// reassigned, so its elements can still change.
        /// </summary>
        public readonly KeyBlueprint[] keys;

        public KeyBlock(string blockName, float originColumnUnits, KeyBlueprint[] keys)
        {
            this.blockName = blockName;
            this.originColumnUnits = originColumnUnits;
            this.keys = keys;
        }
    }
}
