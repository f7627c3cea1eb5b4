/*
 * Stores the six transformer quantities in a dictionary keyed by VarKey and normalizes every
 * write. Turn counts are rounded and kept at 1 or more, and every other value is kept at 0.001 or
 * more, so a slider at 0 stores 0.001. Get returns 0 for a key that was never set.
 */
using System.Collections.Generic;
using UnityEngine;
using _SSC.Script.Physic.Chapter12;

namespace _TALTANOR.Script.Physic.Chapter12
{
    public class TransformerData
    {
        private readonly Dictionary<VarKey, float> _values = new Dictionary<VarKey, float>();

        public TransformerData()
        {
            // The defaults form a consistent 1:2 step-up: 200/400 = 100/200, and 200·5 = 400·2.5 =
            // 1000.
            Set(VarKey.Vp, 200f);
            Set(VarKey.Vs, 400f);
            Set(VarKey.Np, 100f);
            Set(VarKey.Ns, 200f);
            Set(VarKey.Ip, 5.0f);
            Set(VarKey.Is, 2.5f);
        }

        public float Get(VarKey key)
        {
            return _values.GetValueOrDefault(key, 0f);
        }

        public void Set(VarKey key, float value)
        {
            _values[key] = Normalize(key, value);
        }

        private static float Normalize(VarKey key, float value)
        {
            return key switch
            {
                VarKey.Np or VarKey.Ns => Mathf.Max(1f, Mathf.Round(value)),
                _ => Mathf.Max(0.001f, value),
            };
        }
    }
}
