/*
 * Switches a circuit diagram between layouts and writes its resistor, voltage and current labels.
 * SetCurrentCicuitType shows one layout chosen by id. SetResistorVoltageCurrentValue passes each
 * supplied value to SetTMPValue, which formats it into the matching TextMeshPro label with its
 * symbol and unit.
 */
using TelriRix.UI;
using TMPro;
using UnityEngine;

public class Sec4CircuitElectricCurrentController : Formula<CircuitElectricCurrentFormula>
{
    [SerializeField] Transform parallelCircuit;
    [SerializeField] Transform SerieslCircuit;
    [SerializeField] Transform seriesResistor;

    [SerializeField] TextMeshPro seriesR1;
    [SerializeField] TextMeshPro seriesR2;
    [SerializeField] TextMeshPro parallelR1;
    [SerializeField] TextMeshPro parallelR2;
    [SerializeField] TextMeshPro intResistance;
    [SerializeField] TextMeshPro voltage;
    [SerializeField] TextMeshPro current;

    /// <summary>
    /// Id 0 shows the series circuit without the extra series resistor, 1 shows it with that
    /// resistor, and 2 shows only the parallel circuit. Any other id leaves all three objects as
    /// they are.
    /// </summary>
    public void SetCurrentCicuitType(int id)
    {
        if (id == 0)
        {
            parallelCircuit.gameObject.SetActive(false);
            SerieslCircuit.gameObject.SetActive(true);
            seriesResistor.gameObject.SetActive(false);
            return;
        }
        else if (id == 1)
        {
            parallelCircuit.gameObject.SetActive(false);
            SerieslCircuit.gameObject.SetActive(true);
            seriesResistor.gameObject.SetActive(true);
            return;
        }
        else if (id == 2)
        {
            parallelCircuit.gameObject.SetActive(true);
            SerieslCircuit.gameObject.SetActive(false);
            seriesResistor.gameObject.SetActive(false);
            return;
        }
    }

    /// <summary>
    /// Every argument is optional, so callers can update only some labels by using named arguments.
    /// A null value leaves that label's existing text untouched.
    /// </summary>
    public void SetResistorVoltageCurrentValue(float? resistor1 = null,
                                      float? resistor2 = null,
                                      float? resistorP1 = null,
                                      float? resistorP2 = null,
                                      float? intResistanceValue = null,
                                      float? voltageValue = null,
                                      float? currentValue = null)
    {
        SetTMPValue(seriesR1, resistor1, "R<sub>1</sub> = ", "Ω");
        SetTMPValue(seriesR2, resistor2, "R<sub>2</sub> = ", "Ω");
        SetTMPValue(parallelR1, resistorP1, "R<sub>1p</sub> = ", "Ω");
        SetTMPValue(parallelR2, resistorP2, "R<sub>2p</sub> = ", "Ω");
        SetTMPValue(intResistance, intResistanceValue, "r = ", "Ω");
        SetTMPValue(voltage, voltageValue, "V = ", "V");
        SetTMPValue(current, currentValue, "I = ", "A");
    }

    private void SetTMPValue(TextMeshPro tmp, float? value, string prefix = "", string postfix = "")
    {
        if (tmp != null && value.HasValue)
            tmp.text = $"{prefix}{value.Value:0.##} {postfix}";
    }
}
