using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    /// <summary>
    /// Builds the scene-side apparatus that carries the two gas sources:
    /// the glass tank (NH3), the Erlenmeyer flask (HCl), and the shared glowing pedestal.
    /// All parts are code-generated so the lab keeps its polished look without extra prefabs.
    /// </summary>
    public static class ApparatusBuilder
    {
        private static Shader _litShader;

        /// <summary>
        /// The shader is looked up once and cached. It stays null when the URP Lit shader is
        /// unavailable, and every caller checks for that.
        /// </summary>
        private static Shader LitShader
            => _litShader != null ? _litShader : (_litShader = Shader.Find("Universal Render Pipeline/Lit"));

        /// <summary>
        /// Cylindrical aqueous-ammonia tank with metal bands, a pressure gauge, and a spout.
        /// <paramref name="gaugeAzimuthDegrees"/> rotates the gauge around the tank so it can hang on
        /// the opposite side to the acid gauge (e.g. ammonia on one side, HCl on the other).
        /// </summary>
        public static void BuildGaugeTank(Transform anchor, float radius, float height,
            Material glassMat, Material metalMat, Color accent,
            out Transform nozzle, out Transform needlePivot,
            float gaugeAzimuthDegrees = 0f)
        {
            // Glass body.
            var body = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            body.name = "TankBody";
            body.transform.SetParent(anchor, false);
            // Unity's cylinder primitive is 2 units tall, so a Y scale of height*0.5 makes it
            // exactly height tall. Placing it at height*0.5 puts its base at the anchor.
            body.transform.localScale = new Vector3(radius * 2f, height * 0.5f, radius * 2f);
            body.transform.localPosition = Vector3.up * (height * 0.5f);
            // Destroy is deferred to the end of the frame, so colliders linger for one frame. The
            // same applies to every primitive built here.
            Object.Destroy(body.GetComponent<Collider>());
            if (glassMat != null)
            {
                // Each tank gets its own copy, so tinting one gas's glass leaves the shared
                // material untouched.
                var mat = new Material(glassMat) { name = "TankGlass_" + anchor.name };
                if (mat.HasProperty("_RimColor"))  mat.SetColor("_RimColor", accent);
                // An alpha of 0.05 keeps the glass almost fully see-through while still carrying
                // the accent hue.
                if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", new Color(accent.r, accent.g, accent.b, 0.05f));
                body.GetComponent<MeshRenderer>().material = mat;
            }

            // Metal collars (top and bottom).
            BuildBand(anchor, radius, height * 0.05f, 0f, metalMat);
            // The two bands sit centred on the tank's bottom (y 0) and top (y height). Each is 5%
            // of the height tall and 6% wider than the body.
            BuildBand(anchor, radius, height * 0.05f, height, metalMat);

            // Gauge built on its own mount so we can rotate it around the tank before building.
            needlePivot = BuildGaugeDial(anchor, radius, height, metalMat, gaugeAzimuthDegrees);

            // Small spout on top.
            var spout = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            spout.name = "Nozzle";
            spout.transform.SetParent(anchor, false);
            spout.transform.localScale = new Vector3(radius * 0.24f, height * 0.07f, radius * 0.24f);
            // The spout's centre sits at height*1.07 and its half-height is 0.07*height, so it
            // rises from the tank top to height*1.14.
            spout.transform.localPosition = Vector3.up * (height + height * 0.07f);
            Object.Destroy(spout.GetComponent<Collider>());
            if (metalMat != null) spout.GetComponent<MeshRenderer>().sharedMaterial = metalMat;

            var nozzleGo = new GameObject("NozzleTip");
            nozzleGo.transform.SetParent(anchor, false);
            // The tip is placed at height*1.16, just above the spout's top at 1.14*height, where
            // gas can be emitted.
            nozzleGo.transform.localPosition = Vector3.up * (height + height * 0.16f);
            nozzle = nozzleGo.transform;
        }

        private static void BuildBand(Transform anchor, float radius, float bandHeight, float atY, Material metalMat)
        {
            var band = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            band.name = "Band";
            band.transform.SetParent(anchor, false);
            band.transform.localScale = new Vector3(radius * 2.12f, bandHeight * 0.5f, radius * 2.12f);
            band.transform.localPosition = Vector3.up * atY;
            Object.Destroy(band.GetComponent<Collider>());
            if (metalMat != null) band.GetComponent<MeshRenderer>().sharedMaterial = metalMat;
        }

        // —— Gauge ——

        /// <summary>
        /// Builds a pressure dial on a mount that sits proud of the tank wall. The mount is rotated
        /// around the tank (<paramref name="azimuthDegrees"/>) before we add the rim, face, and needle,
        /// so different gases can show their gauges on different sides. Returns the needle pivot so
        /// the caller can rotate it per gas.
        /// </summary>
        private static Transform BuildGaugeDial(Transform anchor, float radius, float height,
            Material metalMat, float azimuthDegrees)
        {
            // An empty mount parented to the tank carries the gauge.
            var mount = new GameObject("GaugeMount");
            mount.transform.SetParent(anchor, false);
            // The gauge hangs at 42% of the tank height.
            mount.transform.localPosition = Vector3.up * (height * 0.42f);
            // Rotate around the local up so "local forward" of the mount points where the
            // caller asked.
            mount.transform.localRotation = Quaternion.Euler(0f, azimuthDegrees, 0f);

            // Outer metal rim.
            var rim = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            rim.name = "GaugeRim";
            rim.transform.SetParent(mount.transform, false);
            rim.transform.localScale = new Vector3(radius * 0.72f, 0.015f, radius * 0.72f);
            // The offset of 1.04*radius puts the dial just outside the glass wall.
            rim.transform.localPosition = new Vector3(0f, 0f, radius * 1.04f);
            // Tipping the cylinder 90° makes its flat face point outward along Z.
            rim.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            Object.Destroy(rim.GetComponent<Collider>());
            if (metalMat != null) rim.GetComponent<MeshRenderer>().sharedMaterial = metalMat;

            // White face.
            var face = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            face.name = "GaugeFace";
            face.transform.SetParent(rim.transform, false);
            // This scale is relative to the rim. The face is 86% of the rim's width, and its 1.4
            // thickness makes it stick out slightly past the rim on both sides.
            face.transform.localScale = new Vector3(0.86f, 1.4f, 0.86f);
            face.transform.localPosition = Vector3.up * 0.01f;
            Object.Destroy(face.GetComponent<Collider>());
            if (LitShader != null)
            {
                var matFace = new Material(LitShader) { color = new Color(0.93f, 0.95f, 0.98f) };
                matFace.EnableKeyword("_EMISSION");
                matFace.SetColor("_EmissionColor", new Color(0.35f, 0.38f, 0.45f));
                face.GetComponent<MeshRenderer>().material = matFace;
            }

            // Needle group — parented to a pivot at the gauge face that rotates for pressure readout
            var pivot = new GameObject("GaugeNeedlePivot");
            pivot.transform.SetParent(face.transform, false);
            // The pivot sits in the face's local space, where Y is the outward axis, so the needle
            // turns about that axis.
            pivot.transform.localPosition = Vector3.up * 0.02f;
            // -55° is the starting needle angle before any caller rotates the pivot.
            pivot.transform.localRotation = Quaternion.Euler(0f, -55f, 0f); // low-pressure seed

            // Red needle
            var needle = GameObject.CreatePrimitive(PrimitiveType.Cube);
            needle.name = "GaugeNeedle";
            needle.transform.SetParent(pivot.transform, false);
            needle.transform.localScale = new Vector3(0.05f, 0.02f, 0.42f);
            // Offsetting the needle by half its 0.42 length makes it swing from one end instead of
            // the middle.
            needle.transform.localPosition = new Vector3(0f, 0f, 0.21f);
            Object.Destroy(needle.GetComponent<Collider>());
            if (LitShader != null)
            {
                var matNeedle = new Material(LitShader) { color = new Color(0.92f, 0.2f, 0.16f) };
                matNeedle.EnableKeyword("_EMISSION");
                matNeedle.SetColor("_EmissionColor", new Color(0.55f, 0.1f, 0.08f));
                needle.GetComponent<MeshRenderer>().material = matNeedle;
            }

            return pivot.transform;
        }

        // —— Erlenmeyer flask (HCl) ——

        /// <summary>
        /// Procedural Erlenmeyer flask built by lathing a bell-like profile (wide base curving into a
        /// conical shoulder narrowing to a neck). No imported mesh, but reads as a flask.
        /// </summary>
        public static void BuildErlenmeyerFlask(Transform anchor, float baseRadius, float height,
            Material glassMat, Color accent, out Transform neck)
        {
            // Lathe profile in anchor-local space (y = 0 at diffusion plane).
            var profile = new[]
            {
                new Vector2(baseRadius * 0.92f, 0f),            // flat round bottom
                new Vector2(baseRadius * 1.00f, height * 0.06f),
                new Vector2(baseRadius * 0.90f, height * 0.32f),
                new Vector2(baseRadius * 0.62f, height * 0.58f),// conical shoulder
                new Vector2(baseRadius * 0.34f, height * 0.80f),
                new Vector2(baseRadius * 0.22f, height * 0.95f),// neck
                new Vector2(baseRadius * 0.20f, height * 1.02f), // cork collar
                new Vector2(baseRadius * 0.24f, height * 1.05f)
            };

            // The profile points run bottom to top. The radius narrows to the neck and flares
            // slightly at the collar, from 0.20 to 0.24 of baseRadius.
            var mesh = LatheMeshBuilder.Build(profile, 24);
            var body = new GameObject("FlaskBody");
            body.transform.SetParent(anchor, false);
            body.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = body.AddComponent<MeshRenderer>();
            if (glassMat != null)
            {
                var mat = new Material(glassMat) { name = "FlaskGlass_" + anchor.name };
                if (mat.HasProperty("_RimColor"))  mat.SetColor("_RimColor", accent);
                if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", new Color(accent.r, accent.g, accent.b, 0.05f));
                mr.material = mat;
            }

            // Neck marker just above the flask mouth.
            var neckGo = new GameObject("Neck");
            neckGo.transform.SetParent(anchor, false);
            // The marker sits at 1.08*height, just above the profile's top at 1.05*height.
            neckGo.transform.localPosition = Vector3.up * (height * 1.08f);
            neck = neckGo.transform;
        }

        // —— Perfume atomizer ——

        /// <summary>
        /// Small perfume-atomizer dressing: a coloured bottle, a glowing bulb, and a slim metal stem,
        /// tinted from <paramref name="accent"/>.
        /// </summary>
        public static void BuildPerfumeAtomizer(Transform parent, float scale, Color accent)
        {
            var root = new GameObject("PerfumeAtomizer");
            root.transform.SetParent(parent, false);

            var bottle = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            bottle.name = "AtomizerBody";
            bottle.transform.SetParent(root.transform, false);
            // Cylinder height is 2 units, so a Y scale of scale*0.38 and a centre at scale*0.38
            // seat the bottle on the parent.
            bottle.transform.localScale = new Vector3(scale * 0.5f, scale * 0.38f, scale * 0.5f);
            bottle.transform.localPosition = Vector3.up * (scale * 0.38f);
            Object.Destroy(bottle.GetComponent<Collider>());

            if (LitShader != null)
            {
                var mat = new Material(LitShader) { color = accent };
                mat.EnableKeyword("_EMISSION");
                mat.SetColor("_EmissionColor", accent * 0.5f);
                bottle.GetComponent<MeshRenderer>().material = mat;
            }

            var bulb = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            bulb.name = "AtomizerBulb";
            bulb.transform.SetParent(root.transform, false);
            bulb.transform.localScale = Vector3.one * (scale * 0.4f);
            // The bulb centre at 0.82*scale with radius 0.2*scale sits on the bottle's top at
            // 0.76*scale, overlapping it slightly.
            bulb.transform.localPosition = Vector3.up * (scale * 0.82f);
            Object.Destroy(bulb.GetComponent<Collider>());
            if (LitShader != null)
            {
                var mat = new Material(LitShader) { color = Color.Lerp(accent, Color.white, 0.35f) };
                mat.EnableKeyword("_EMISSION");
                mat.SetColor("_EmissionColor", Color.Lerp(accent, Color.white, 0.35f) * 0.35f);
                bulb.GetComponent<MeshRenderer>().material = mat;
            }

            var stem = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            stem.name = "AtomizerStem";
            stem.transform.SetParent(root.transform, false);
            stem.transform.localScale = new Vector3(scale * 0.06f, scale * 0.22f, scale * 0.06f);
            stem.transform.localPosition = Vector3.up * (scale * 1.10f);
            Object.Destroy(stem.GetComponent<Collider>());
            if (LitShader != null)
            {
                var mat = new Material(LitShader) { color = new Color(0.75f, 0.78f, 0.82f) };
                mat.EnableKeyword("_EMISSION");
                mat.SetColor("_EmissionColor", new Color(0.28f, 0.29f, 0.32f));
                stem.GetComponent<MeshRenderer>().material = mat;
            }
        }

        /// <summary>
        /// Flat glowing quad under the apparatus, sized from <paramref name="radius"/>.
        /// </summary>
        public static void BuildPedestalGlow(Transform anchor, float radius, Color accent, Material gasCloudMat)
        {
            var disc = GameObject.CreatePrimitive(PrimitiveType.Quad);
            disc.name = "PedestalGlow";
            disc.transform.SetParent(anchor, false);
            // The small 0.02 lift keeps the glow off the floor plane to avoid z-fighting.
            disc.transform.localPosition = Vector3.up * 0.02f;
            // A quad faces -Z, so rotating it 90° about X lays it flat facing up.
            disc.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            disc.transform.localScale = Vector3.one * (radius * 3.2f);
            Object.Destroy(disc.GetComponent<Collider>());
            var mr = disc.GetComponent<MeshRenderer>();
            if (gasCloudMat != null)
            {
                var mat = new Material(gasCloudMat) { name = "Pedestal_" + anchor.name };
                if (mat.HasProperty("_TintColor")) mat.SetColor("_TintColor", accent);
                // _Additive is set only when the copied material supports it, so other shaders
                // still work.
                if (mat.HasProperty("_Additive"))  mat.SetFloat("_Additive", 1f);
                mr.material = mat;
            }
        }
    }
}
