/*
 * Maps each mechanics mode to a TeX-style formula string. Modes without a case return an empty
 * string, which MechanicsUIBangla writes as-is into its formula text.
 */
using UnityEngine;

public static class MechanicsFormulaLibrary
{
    public static string GetFormula(MechanicsMode mode)
    {
        switch (mode)
        {
            case MechanicsMode.Newton2:
                // Verbatim strings keep the backslash commands without escaping.
                return @"\vec{F}_{net}=m\vec{a}\qquad a=\frac{F_{net}}{m}";

            case MechanicsMode.InclinedPlane:
                return @"mg\sin\theta - f = ma \qquad f=\mu N \qquad N=mg\cos\theta";

            case MechanicsMode.Projectile:
                return @"x=v_0 t\cos\theta,\quad y=v_0 t\sin\theta-\frac{1}{2}gt^2";

            case MechanicsMode.UniformAccel:
                return @"v=u+at,\quad s=ut+\frac{1}{2}at^2,\quad v^2=u^2+2as";

            case MechanicsMode.Circular:
                return @"a_c=\frac{v^2}{r}=\omega^2 r,\quad F_c= m\frac{v^2}{r}";

            default:
                return "";
        }
    }
}
