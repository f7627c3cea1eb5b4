/*
 * Writes PulleyLab's parameters and solution into the panel's text fields: the masses and forces
 * with units, the state of motion, and a multi-line working with the numbers filled in. The
 * working can be written as TeX or as plain text, depending on useTexMarkup.
 */
using PhysicsSim.Perf;

namespace PhysicsLab.Pulley
{
    public sealed partial class PulleyLabUI
    {
        /// <summary>
        /// Writes every live readout from the lab's current parameters and solution. Subscribed to
        /// PulleyLab.SolutionChanged while enabled.
        /// </summary>
        void Refresh()
        {
            // Called before a lab is assigned, it leaves every field as it is.
            if (lab == null) return;
            SystemParams p = lab.Params;
            Solution s = lab.Solution;

            Write(massM0Text, p.m0, "0.##", " kg");
            Write(massM1Text, p.m1, "0.##", " kg");
            Write(massM2Text, p.m2, "0.##", " kg");
            Write(accelerationText, s.A, "0.###", " m/s²");
            Write(tension1Text, s.T1, "0.##", " N");
            Write(tension2Text, s.T2, "0.##", " N");
            Write(frictionText, s.Friction, "0.##", " N");

            // Dir above zero means the drive pulls m2 down.
            if (stateText != null)
                SimUi.SetTex(stateText, s.IsStatic ? "Static: friction holds the block"
                    : s.Dir > 0 ? "Moving: m2 falls, m1 rises" : "Moving: m1 falls, m2 rises");

            if (workingText == null) return;
            // In TeX mode a line break is the two-backslash command; otherwise it is a newline.
            string br = useTexMarkup ? "\\\\" : "\n";
            string times = useTexMarkup ? "\\times" : "×";
            // The shared builder is cleared so each refresh starts from empty.
            _sb.Clear();
            _sb.Append("F = (m_2 - m_1) ").Append(times).Append(" g = ").Append(s.Drive.ToString("0.##", Inv)).Append(" N").Append(br);
            _sb.Append("f_{max} = \\mu ").Append(times).Append(" m_0 ").Append(times).Append(" g = ").Append(s.FrictionMax.ToString("0.##", Inv)).Append(" N").Append(br);
            // In the static case friction cancels the drive, so no acceleration is derived.
            if (s.IsStatic) _sb.Append("|F| \\le f_{max}, a = 0");
            else _sb.Append("a = (|F| - f_{max}) / (m_0 + m_1 + m_2) = ").Append(s.A.ToString("0.###", Inv)).Append(" m/s^2");
            _sb.Append(br).Append("T_1 = ").Append(s.T1.ToString("0.##", Inv)).Append(" N, T_2 = ").Append(s.T2.ToString("0.##", Inv)).Append(" N");
            SimUi.SetTex(workingText, _sb.ToString());
        }
    }
}
