/*
 * Solves V_p/V_s = n_p/n_s for the requested quantity, stores the result in the TransformerData
 * and returns a TeX derivation whose last line reads the stored value back. Targets outside the
 * four cases return an empty string and write nothing.
 */
using _SSC.Script.Physic.Chapter12;
namespace _TALTANOR.Script.Physic.Chapter12
{
    public class VnStrategy : ITransformerStrategy
    {
        public string ModeId => "V_n";
        public string Formula => "\\frac{V_p}{V_s} = \\frac{n_p}{n_s}";

        public VarKey[] SupportedVariables => new[] { VarKey.Vp, VarKey.Vs, VarKey.Np, VarKey.Ns };

        public string Calculate(TransformerData data, VarKey target)
        {
            float vp = data.Get(VarKey.Vp);
            float vs = data.Get(VarKey.Vs);
            float np = data.Get(VarKey.Np);
            float ns = data.Get(VarKey.Ns);

            switch (target)
            {
                case VarKey.Vs:
                    // Example: V_p = 220, n_p = 100 and n_s = 50 give V_s = 220 × (50 / 100) =
                    // 110.
                    data.Set(VarKey.Vs, vp * (ns / np));
                    return $@"\\ V_s = \frac{{V_p n_s}}{{n_p}} \\ V_s = \frac{{{vp:F2} \text{{ V}} \times {ns:0}}}{{{np:0}}} \\ V_s = {data.Get(VarKey.Vs):F2} \text{{ V}}";

                case VarKey.Vp:
                    data.Set(VarKey.Vp, vs * (np / ns));
                    return $@"\\ V_p = \frac{{V_s n_p}}{{n_s}} \\ V_p = \frac{{{vs:F2} \text{{ V}} \times {np:0}}}{{{ns:0}}} \\ V_p = {data.Get(VarKey.Vp):F2} \text{{ V}}";

                case VarKey.Ns:
                    data.Set(VarKey.Ns, np * (vs / vp));
                    // The "0" format rounds only the displayed text, while Set receives the
                    // unrounded quotient. For example, 100 × 110 / 220 = 50 prints as 50, but 100
                    // × 100 / 220 ≈ 45.45 prints as 45.
                    return $@"\\ n_s = \frac{{n_p V_s}}{{V_p}} \\ n_s = \frac{{{np:0} \times {vs:F2} \text{{ V}}}}{{{vp:F2} \text{{ V}}}} \\ n_s = {data.Get(VarKey.Ns):0}"; // Số vòng dây nên hiển thị nguyên

                case VarKey.Np:
                    data.Set(VarKey.Np, ns * (vp / vs));
                    return $@"\\ n_p = \frac{{n_s V_p}}{{V_s}} \\ n_p = \frac{{{ns:0} \times {vp:F2} \text{{ V}}}}{{{vs:F2} \text{{ V}}}} \\ n_p = {data.Get(VarKey.Np):0}";
                
                default: return string.Empty;
            }
        }
    }
}
