/*
 * Solves V_p/V_s = I_s/I_p for whichever of the four quantities is requested. Calculate writes the
 * solved value into the TransformerData with Set and returns a three-line TeX derivation: formula,
 * substituted numbers and result. The result line reads the value back from data after Set. Any
 * other target returns an empty string and writes nothing.
 */
using _SSC.Script.Physic.Chapter12;
namespace _TALTANOR.Script.Physic.Chapter12
{
    public class VIStrategy : ITransformerStrategy
    {
        public string ModeId => "V_I";
        public string Formula => "\\frac{V_p}{V_s} = \\frac{I_s}{I_p}"; // Công thức hiển thị

        public VarKey[] SupportedVariables => new[] { VarKey.Vp, VarKey.Vs, VarKey.Ip, VarKey.Is };

        public string Calculate(TransformerData data, VarKey target)
        {
            float vp = data.Get(VarKey.Vp);
            float vs = data.Get(VarKey.Vs);
            float ip = data.Get(VarKey.Ip);
            float s = data.Get(VarKey.Is);
            
            switch (target)
            {
                case VarKey.Vs:
                    // Example: V_p = 220, I_p = 5 and I_s = 10 give V_s = 220 × (5 / 10) = 110.
                    data.Set(VarKey.Vs, vp * (ip / s));
                    // In this verbatim interpolated string, "\\" stays as TeX's line break and
                    // doubled braces become literal TeX braces. Every input prints with two
                    // decimals.
                    return $@"\\ V_s = \frac{{V_p I_p}}{{I_s}} \\ V_s= \frac{{{vp:F2} \text{{ V}} \times {ip:F2} \text{{ A}}}}{{{s:F2} \text{{ A}}}} \\ V_s= {data.Get(VarKey.Vs):F2} \text{{ V}}";

                case VarKey.Vp:
                    data.Set(VarKey.Vp, vs * (s / ip));
                    return $@"\\ V_p = \frac{{V_s I_s}}{{I_p}} \\ V_p = \frac{{{vs:F2} \text{{ V}} \times {s:F2} \text{{ A}}}}{{{ip:F2} \text{{ A}}}} \\ V_p = {data.Get(VarKey.Vp):F2} \text{{ V}}";

                case VarKey.Is:
                    data.Set(VarKey.Is, ip * (vp / vs));
                    return $@"\\ I_s = \frac{{V_p I_p}}{{V_s}} \\ I_s = \frac{{{vp:F2} \text{{ V}} \times {ip:F2} \text{{ A}}}}{{{vs:F2} \text{{ V}}}} \\I_s = {data.Get(VarKey.Is):F2} \text{{ A}}";

                case VarKey.Ip:
                    data.Set(VarKey.Ip, s * (vs / vp));
                    return $@"\\ I_p = \frac{{V_s I_s}}{{V_p}} \\ I_p = \frac{{{vs:F2} \text{{ V}} \times {s:F2} \text{{ A}}}}{{{vp:F2} \text{{ V}}}} \\ I_p = {data.Get(VarKey.Ip):F2} \text{{ A}}";

                default: return string.Empty;
            }
        }
    }
}
