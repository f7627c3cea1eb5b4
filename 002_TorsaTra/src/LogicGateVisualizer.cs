/*
 * Shows the outputs of seven logic gates for two toggleable inputs A and B. Button clicks, wired
 * in Start, flip one input and recolor its image green or red, then UpdateLogic rewrites every
 * label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LogicGateVisualizer : MonoBehaviour
{
    public Button inputA;
    public Button inputB;
    public TextMeshProUGUI InputAValue;
    public TextMeshProUGUI InputBValue;

    public TMP_Text andText;
    public TMP_Text orText;
    public TMP_Text notText;
    public TMP_Text nandText;
    public TMP_Text norText;
    public TMP_Text xorText;
    public TMP_Text xnorText;
    public TMP_Text truthTableText;

    public Image toggleA;
    public Image toggleB;

    private bool A, B;

    void Start()
    {
        inputA.onClick.AddListener(()=> ToggleA());
        inputB.onClick.AddListener(()=> ToggleB());
        
    }

    public void ToggleA()
    {
        A = !A;
        SetColor(toggleA, A);
        UpdateLogic();
    }

    public void ToggleB()
    {
        B = !B;
        SetColor(toggleB, B);
        UpdateLogic();
    }

    void UpdateLogic()
    {
        InputAValue.text = A ? "1" : "0";
        InputBValue.text = B ? "1" : "0";

        // The inputs become 0 or 1 integers so bitwise operators give the gate results directly.
        int a = A ? 1 : 0;
        int b = B ? 1 : 0;

       // Gates
        int and = a & b;
        int or = a | b;
        int not = a == 1 ? 0 : 1;
        // Because a and b are only ever 0 or 1, subtracting from 1 inverts a result; a=1, b=1
        // gives NAND = 1 - 1 = 0.
        int nand = 1 - (a & b);
        int nor = 1 - (a | b);
        int xor = a ^ b;
        int xnor = 1 - (a ^ b);

        // Formatted Text
        andText.text = "AND  = " + and;
        orText.text = "OR   = " + or;
        notText.text = "NOT A = " + not;
        nandText.text = "NAND = " + nand;
        norText.text = "NOR  = " + nor;
        xorText.text = "XOR  = " + xor;
        xnorText.text = "XNOR = " + xnor;

        // Truth Table
        truthTableText.text =
"Truth Table\n" +
"A  B | AND  OR  NAND  NOR  XOR  XNOR\n" +
"0  0 |   0        0         1         1        0         1\n" +
"0  1 |   0        1         1         0        1         0\n" +
"1  0 |   0        1         1         0        1         0\n" +
"1  1 |   1        1         0         0        0         1";
    }

    private static void SetColor(Image image, bool value)
    {
        image.color = value ? new Color(0, 1, 0) : new Color(1, 0, 0);
    }
}
