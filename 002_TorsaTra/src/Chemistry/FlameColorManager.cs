/*
 * Shows a flame-test colour and label for an element tile dropped into this object's trigger.
 * OnTriggerEnter copies the atomic number from the entering object's ElementProperties and
 * destroys that object. Update then sees the number has changed and calls UpdateFlameColor once.
 * That method gets colour, name and description from GetFlameColor and writes them to the flame
 * image, the particle material and the label. atomicNumber is public, so setting it from elsewhere
 * triggers the same refresh.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Chemistry
{
    public class FlameColorManager : MonoBehaviour
    {
        public Image flameImage;
        public Text elementLabel;
        public Material ParticleSystem;

        public int atomicNumber = 1;
        /// <summary>
        /// This starts at -1, so the first Update always draws the default number 1. That number
        /// has no case of its own, so it shows gray with the label "Element #1" and "No visible
        /// flame".
        /// </summary>
        int currentAtomicNumber = -1;
        void Update()
        {
            if (atomicNumber != currentAtomicNumber)
            {
                UpdateFlameColor(atomicNumber);
                currentAtomicNumber = atomicNumber;
            }
        }

        private void OnTriggerEnter(Collider collision)
        {
            // Any object that enters the trigger is destroyed; its ElementProperties supplies the
            // new number.
            ElementProperties properties = collision.GetComponent<ElementProperties>();
            atomicNumber = properties.AtomicNumber;
            Destroy(collision.gameObject);
        }

        void UpdateFlameColor(int z)
        {
            Color color;
            string name, desc;
            GetFlameColor(z, out color, out name, out desc);

            // The particle material is recoloured only when flameImage is set. ParticleSystem is a
            // Material, so changing its colour affects every renderer that shares that material.
            if (flameImage != null)
            {
                flameImage.color = color;
                ParticleSystem.color = color;
            }

            if (elementLabel != null)
            {
                // For 11 this gives "Sodium", then a new line with "Flame: Bright yellow".
                elementLabel.text = $"{name} \nFlame: {desc}";
            }
        }

        /// <summary>
        /// Defaults are assigned before the switch because out parameters must be set on every
        /// path. Every case, default included, overwrites name and desc, so "Unknown" and "No
        /// distinct color" are never returned. Numbers without a case keep only the gray colour.
        /// </summary>
        void GetFlameColor(int z, out Color color, out string name, out string desc)
        {
            // Default values
            color = Color.gray;
            name = "Unknown";
            desc = "No distinct color";

            switch (z)
            {
                // Group 1 - Alkali Metals
                case 3:
                    color = Color.red; // Lithium - crimson red
                    name = "Lithium"; desc = "Crimson red"; break;
                case 11:
                    color = new Color(1f, 0.65f, 0f); // Sodium - yellow
                    name = "Sodium"; desc = "Bright yellow"; break;
                case 19:
                    color = new Color(0.6f, 0.25f, 1f); // Potassium - lilac
                    name = "Potassium"; desc = "Lilac / light purple"; break;
                case 37:
                    color = new Color(0.35f, 0.0f, 0.7f); // Rubidium - red-violet
                    name = "Rubidium"; desc = "Red-violet"; break;
                case 55:
                    color = new Color(0.5f, 0.0f, 0.3f); // Cesium - blue-violet
                    name = "Cesium"; desc = "Blue-violet"; break;

                // Group 2 - Alkaline Earth Metals
                case 4:
                    color = Color.white; // Beryllium - white flame, faint
                    name = "Beryllium"; desc = "White (invisible)"; break;
                case 12:
                    color = new Color(1f, 1f, 1f); // Magnesium - brilliant white
                    name = "Magnesium"; desc = "Brilliant white"; break;
                case 20:
                    color = new Color(1f, 0.4f, 0.3f); // Calcium - brick red / orange-red
                    name = "Calcium"; desc = "Brick red / orange-red"; break;
                case 38:
                    color = Color.red; // Strontium - red
                    name = "Strontium"; desc = "Bright red"; break;
                case 56:
                    color = Color.green; // Barium - green
                    name = "Barium"; desc = "Yellow-green"; break;
                case 88:
                    color = new Color(0.86f, 0.08f, 0.24f); // Radium - crimson, theoretical
                    name = "Radium"; desc = "Crimson (assumed)"; break;

                // Group 13 - Boron Group
                case 13:
                    color = new Color(1f, 0.6f, 0.4f); // Aluminum - silvery-white spark
                    name = "Aluminum"; desc = "Silver-white spark"; break;
                // Boron (5), Gallium (31), Indium (49), Thallium (81) – faint or no flame color

                // Group 14 - Carbon Group
                case 82:
                    color = new Color(1f, 0.9f, 0.5f); // Lead – faint, dim colors
                    name = "Lead"; desc = "Blue-white"; break;

                // Transition metals
                case 29:
                    color = new Color(0f, 1f, 0.6f); // Copper
                    name = "Copper"; desc = "Green/blue-green"; break;
                case 24:
                    color = new Color(0.9f, 0.4f, 0.3f); // Chromium
                    name = "Chromium"; desc = "Orange-red"; break;
                default:
                    name = ElementName(z);
                    desc = "No visible flame";
                    break;
            }
        }

        /// <summary>
        /// Label for numbers without a case; 26 gives "Element #26".
        /// </summary>
        string ElementName(int z)
        {
            return $"Element #{z}";
        }
    }
}
