/*
 * Solves n_p/n_s = I_s/I_p, in which more secondary turns mean less secondary current. Calculate
 * writes the solved value into the TransformerData and returns a TeX derivation ending with the
 * value read back from data. Unknown targets give an empty string and leave data unchanged.
 */
using _SSC.Script.Physic.Chapter12;
namespace _TALTANOR.Script.Physic.Chapter12
{
    public class nIStrategy : ITransformerStrategy
    {
        public string ModeId => "n_I";
        public string Formula => "\\frac{n_p}{n_s} = \\frac{I_s}{I_p}";

        public VarKey[] SupportedVariables => new[] { VarKey.Np, VarKey.Ns, VarKey.Ip, VarKey.Is };

        public string Calculate(TransformerData data, VarKey target)
        {
            float np = data.Get(VarKey.Np);
            float ns = data.Get(VarKey.Ns);
            float ip = data.Get(VarKey.Ip);
            float s = data.Get(VarKey.Is);

            switch (target)
            {
                case VarKey.Ns:
                    // Example: n_p = 100, I_p = 5 and I_s = 10 give n_s = 100 × (5 / 10) = 50.
                    data.Set(VarKey.Ns, np * (ip / s));
                    return $@"\\ n_s = \frac{{n_p I_p}}{{I_s}} \\ n_s = \frac{{{np:0} \times {ip:F2} \text{{ A}}}}{{{s:F2} \text{{ A}}}} \\ n_s = {data.Get(VarKey.Ns):0}"; // Số vòng dây -> số nguyên

                case VarKey.Np:
                    data.Set(VarKey.Np, ns * (s / ip));
                    return $@"\\ n_p = \frac{{n_s I_s}}{{I_p}} \\ n_p = \frac{{{ns:0} \times {s:F2} \text{{ A}}}}{{{ip:F2} \text{{ A}}}} \\ n_p = {data.Get(VarKey.Np):0}"; // Số vòng dây -> số nguyên

                case VarKey.Is:
                    // Example: n_p = 100, n_s = 50 and I_p = 5 give I_s = 5 × (100 / 50) = 10.
                    // Turn counts appear without a unit in the substitution line.
                    data.Set(VarKey.Is, ip * (np / ns));
                    return $@"\\ I_s = \frac{{n_p I_p}}{{n_s}} \\ I_s = \frac{{{np:0} \times {ip:F2} \text{{ A}}}}{{{ns:0}}} \\ I_s = {data.Get(VarKey.Is):F2} \text{{ A}}";

                case VarKey.Ip:
                    data.Set(VarKey.Ip, s * (ns / np));
                    return $@"\\ I_p = \frac{{n_s I_s}}{{n_p}} \\ I_p = \frac{{{ns:0} \times {s:F2} \text{{ A}}}}{{{np:0}}} \\ I_p = {data.Get(VarKey.Ip):F2} \text{{ A}}";
                
                default: return string.Empty;
            }
        }
    }
}
