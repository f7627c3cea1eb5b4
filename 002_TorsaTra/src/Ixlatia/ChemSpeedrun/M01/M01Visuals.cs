/*
 * Serializable art and colour settings for the module's scenes. The egg-and-carbon station reads
 * the egg mesh and material, scale mesh, device material, and carbon and egg colours from here,
 * and builds its own geometry or material wherever a slot is left empty.
 */
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.M01
{
    /// <summary>
    /// Art overrides and generation switches for Módulo 1.
    ///
    /// Meshes and materials are optional; where one is left empty, a generated stand-in is used.
    /// </summary>
    [System.Serializable]
    public class M01Visuals
    {
        [Header("Meshes (optional)")]
        public Mesh eggMesh;
        public Mesh beakerMesh;
        public Mesh balloonMesh;
        public Mesh scaleBodyMesh;

        [Header("Materials (optional)")]
        public Material benchMaterial;
        public Material glassMaterial;
        public Material eggMaterial;
        public Material deviceMaterial;

        [Header("Content colours")]
        public Color carbonColour = new Color(0.23f, 0.27f, 0.31f);
        /// <summary>
        /// Colours given four components carry transparency; three-component colours such as
        /// carbonColour and eggColour are opaque.
        /// </summary>
        public Color waterColour = new Color(0.31f, 0.66f, 0.91f, 0.75f);
        public Color co2Colour = new Color(0.91f, 0.89f, 0.85f, 0.30f);
        /// <summary>
        /// Used only when eggMaterial is empty, to build an opaque egg material for each spawned
        /// egg.
        /// </summary>
        public Color eggColour = new Color(0.91f, 0.85f, 0.75f);

        [Header("Generate")]
        [Tooltip("Build the bench top, grid and back wall. Turn off if your scene already has an environment.")]
        public bool buildBench = true;
        [Tooltip("Build key/fill/rim lights. Turn off if your scene is already lit.")]
        public bool buildLighting = true;
        [Tooltip("Move the camera between phases. Turn off to keep your own camera work.")]
        public bool driveCamera = true;
    }
}
