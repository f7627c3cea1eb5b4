using System;
using System.Collections.Generic;
using UnityEngine;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Chemistry.Ch5.Valency
{
    // Colour, text and generated-asset helpers that the other ValencyLab pieces call.
    public partial class ValencyLab : MonoBehaviour
    {
        // An unparsable string leaves transparent black, then takes alpha a.
        private static Color Hex(string h, float a = 1f)
        {
            ColorUtility.TryParseHtmlString("#" + h, out Color c);
            c.a = a;
            return c;
        }

        private static Color Fade(Color c, float a) { c.a *= a; return c; }

        // RGBA hex, so colours that differ only in alpha get their own cached assets.
        private static string Key(Color c) { return ColorUtility.ToHtmlStringRGBA(c); }

        // Multi-language text is processed before it is assigned.
        private static string P(string s) { return MultiLangText.Process(s); }

        // Generated assets are tracked so OnDestroy/DropPersisted can free them.
        private T Own<T>(T obj) where T : UnityEngine.Object
        {
            if (!obj) return obj;
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        // Build-once cache by key; a destroyed entry is rebuilt.
        private T Persist<T>(string key, Func<T> make) where T : UnityEngine.Object
        {
            if (_assets.TryGetValue(key, out UnityEngine.Object o) && o is T t && t) return t;
            T made = Own(make());
            _assets[key] = made;
            return made;
        }

        // A centred sprite at 100 px a unit with the same nine-slice border on all sides.
        private Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border)
        {
            if (_assets.TryGetValue(key, out UnityEngine.Object o) && o is Sprite sp && sp) return sp;
            Texture2D tex = Own(makeTex());
            Sprite s = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            s.name = key;
            _assets[key] = Own(s);
            return s;
        }

        private Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(64, 40, false));
        private Mesh QuadMesh => Persist("mesh_quad", BuildQuad);
        private Mesh CylMesh => Persist("mesh_cyl", () => BuildCylinder(32));

        // Unit cylinder along Y (radius 0.5, y from -0.5 to 0.5), as Rod scales it.
        private static Mesh BuildCylinder(int seg)
        {
            var v = new List<Vector3>(); var tris = new List<int>();
            for (int j = 0; j <= seg; j++)
            {
                float a = j / (float)seg * Mathf.PI * 2f;
                float x = Mathf.Cos(a) * 0.5f, z = Mathf.Sin(a) * 0.5f;
                v.Add(new Vector3(x, -0.5f, z)); v.Add(new Vector3(x, 0.5f, z));
            }
            for (int j = 0; j < seg; j++)
            {
                int a0 = j * 2, b0 = a0 + 2;
                tris.Add(a0); tris.Add(a0 + 1); tris.Add(b0 + 1);
                tris.Add(a0); tris.Add(b0 + 1); tris.Add(b0);
            }
            var m = new Mesh { name = "IsoCylinder" };
            m.SetVertices(v); m.SetTriangles(tris, 0);
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }
    }
}
