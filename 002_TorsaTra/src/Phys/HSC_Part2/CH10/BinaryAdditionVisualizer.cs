/*
 * Adds or subtracts two binary numbers typed by the user, working bit by bit from the least
 * significant end. It shows the result in binary and decimal, a per-bit text log, and four rows of
 * spawned cells for carry or borrow, the two operands and the result. Each operation first wipes
 * the previous output through ClearAll and cleans both inputs through SanitizeBinary. It then
 * reverses the strings so index 0 is the lowest bit, and pads the shorter operand with zeros.
 * Subtraction always takes the larger magnitude minus the smaller and puts the sign only into the
 * displayed text.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Phys.HSC_Part2.CH10
{
public class BinaryAdditionVisualizer : MonoBehaviour
{
    [Header("Inputs")]
    public TMP_InputField InputA;
    public TMP_InputField InputB;

    [Header("Outputs")]
    public TMP_Text BinaryResult;
    public TMP_Text DecimalResult;
    public TMP_Text StepsText;

    [Header("Bit Table (rows)")]
    public Transform CarryRow;
    public Transform NumARow;
    public Transform NumBRow;
    public Transform ResultRow;

    [Header("Prefab")]
    public GameObject BitCellPrefab;
    void Awake()
    {
        // The lambda ignores the new text and re-reads the field, so each edit strips any
        // character other than 0 and 1.
        InputA.onValueChanged.AddListener(a => ValidateBinary(InputA));
        InputB.onValueChanged.AddListener(a => ValidateBinary(InputB));
    }
    
    public void OnAddPressed()
    {
        CalculateAddition();
    }

    public void OnSubtractPressed()
    {
        CalculateSubtraction();
    }

    public void OnResetPressed()
    {
        ResetAll();
    }

    // Keep only 0/1 while typing.
    static void ValidateBinary(TMP_InputField input)
    {
        var s = input.text;
        var filtered = new string(s.Where(c => c == '0' || c == '1').ToArray());
        input.text = filtered;
    }

    /// <summary>
    /// Ripple-carry addition: for 11 + 1 the columns give 1+1+0=2 (bit 0, carry 1), then 1+0+1=2
    /// (bit 0, carry 1), and the leftover carry makes 100, shown as 4 (3 + 1).
    /// </summary>
    void CalculateAddition()
    {
        ClearAll();

        var a = SanitizeBinary(InputA.text);
        var b = SanitizeBinary(InputB.text);

        if (a == "" && b == "")
        {
            return;
        }

        var A = Reverse(a);
        var B = Reverse(b);
        int maxLen = Mathf.Max(A.Length, B.Length);

        int carry = 0;
        var sb = new StringBuilder();
        var stepLog = new StringBuilder();

        for (int i = 0; i < maxLen; i++)
        {
            int bitA = (i < A.Length) ? (A[i] - '0') : 0;
            int bitB = (i < B.Length) ? (B[i] - '0') : 0;

            int s = bitA + bitB + carry;
            int resultBit = s % 2;
            // s ranges from 0 to 3, so s % 2 is the sum bit and s / 2 the carry into the next
            // column; the log that follows prints s - bitA - bitB because carry has already been
            // overwritten, which recovers the incoming carry.
            carry = s / 2;

            // log
            stepLog.AppendLine($"Bit {i + 1}: {bitA} + {bitB} + (carry={s - bitA - bitB}) => sum={s} → result bit: {resultBit}, new carry: {carry}");

            // visual bits
            CreateBit(CarryRow, carry);
            // The carry cell created just before this holds the carry out of this column, not the
            // carry into it.
            CreateBit(NumARow, bitA);
            CreateBit(NumBRow, bitB);
            CreateBit(ResultRow, resultBit);

            // Prepending keeps the string most-significant-bit first while the loop walks up from
            // the lowest bit.
            sb.Insert(0, resultBit); // build result big-endian as we go
        }

        // A leftover carry adds one extra cell to the carry row only, so that row ends one cell
        // longer than the others.
        if (carry > 0)
        {
            // show final carry visual
            CreateBit(CarryRow, carry);
            sb.Insert(0, '1');
            stepLog.AppendLine($"Final carry: {carry} added at MSB.");
        }

        // outputs
        BinaryResult.text = sb.ToString();
        StepsText.text = stepLog.ToString();

        // Decimal values are parsed in base 2 from the sanitized, most-significant-first strings.
        int decA = (a == "") ? 0 : Convert.ToInt32(a, 2);
        int decB = (b == "") ? 0 : Convert.ToInt32(b, 2);
        int dec = Convert.ToInt32(sb.ToString(), 2);
        DecimalResult.text = $"{dec}  ({decA} + {decB})";
    }

    void CalculateSubtraction()
    {
        ClearAll();

        var a = SanitizeBinary(InputA.text);
        var b = SanitizeBinary(InputB.text);

        if (a == "" && b == "")
            return;

        int decA = (a == "") ? 0 : Convert.ToInt32(a, 2);
        int decB = (b == "") ? 0 : Convert.ToInt32(b, 2);

        // Comparing the decimal values fixes the operand order, so the loop always subtracts the
        // smaller magnitude from the larger and never finishes with a pending borrow.
        bool negative = decA < decB;

        string bigger = a;
        string smaller = b;

        if (negative)
        {
            bigger = b;
            smaller = a;
        }

        // logical bit lists (MSB first)
        string Aw = bigger;
        string Bw = smaller;

        string A = Reverse(Aw);
        string B = Reverse(Bw);

        int maxLen = Mathf.Max(A.Length, B.Length);
        int borrow = 0;

        StringBuilder resultReversed = new StringBuilder();
        StringBuilder stepLog = new StringBuilder();

        for (int i = 0; i < maxLen; i++)
        {
            int bitA = (i < A.Length) ? (A[i] - '0') : 0;
            int bitB = (i < B.Length) ? (B[i] - '0') : 0;

            // diff ranges from -2 to 1; a negative value borrows 2 from the next column, so -1
            // becomes bit 1 and -2 becomes bit 0, each with borrow 1. The log recovers the
            // incoming borrow as bitA - bitB - diff.
            int diff = bitA - bitB - borrow;

            int resultBit;

            if (diff >= 0)
            {
                resultBit = diff;
                borrow = 0;
            }
            else
            {
                resultBit = diff + 2;
                borrow = 1;
            }

            // LOG
            stepLog.AppendLine(
                $"Bit {i + 1}: {bitA} - {bitB} - (borrow_in={bitA - bitB - diff}) => diff={diff} → result bit: {resultBit}, borrow_out: {borrow}");

            // VISUAL
            CreateBit(CarryRow, borrow);
            // As in addition, the borrow cell in each column holds the borrow out of that column.
            CreateBit(NumARow, bitA);
            CreateBit(NumBRow, bitB);
            CreateBit(ResultRow, resultBit);

            resultReversed.Insert(0, resultBit);
        }

        // REMOVE leading zeros
        string finalBinary = TrimLeadingZeros(resultReversed.ToString());
        if (finalBinary == "")
            finalBinary = "0";

        // Add negative sign logically only
        BinaryResult.text = (negative ? "-" : "") + finalBinary;
        StepsText.text = stepLog.ToString();

        // Example: inputs 10 and 11 set negative, compute 11 - 10 = 01, and display -1 in binary
        // and -1  (2 - 3) in decimal.
        DecimalResult.text = $"{(negative ? "-" : "")}{Math.Abs(decA - decB)}  ({decA} - {decB})";
    }

    // visuals

    void CreateBit(Transform row, int value)
    {
        // Without a prefab no cells are drawn, but the text outputs still update.
        if (BitCellPrefab == null) return;
        var go = Instantiate(BitCellPrefab, row);
        var label = go.GetComponentInChildren<TMP_Text>();
        if (label) label.text = value.ToString();
    }

    void ClearAll()
    {
        StepsText.text = "";
        BinaryResult.text = "";
        DecimalResult.text = "";
        ClearRow(CarryRow);
        ClearRow(NumARow);
        ClearRow(NumBRow);
        ClearRow(ResultRow);
    }

    void ClearRow(Transform row)
    {
        if (row == null) return;
        // Destroy is deferred to the end of the frame, so the old cells stay children of the row
        // until then.
        for (int i = row.childCount - 1; i >= 0; i--)
            Destroy(row.GetChild(i).gameObject);
    }

    // helpers

    string SanitizeBinary(string s)
    {
        if (s == null) return "";
        var sb = new StringBuilder();
        foreach (var c in s.Trim())
            if (c == '0' || c == '1') sb.Append(c);
        // Leading zeros are stripped and an empty or all-zero input becomes 0; for example "
        // 0010x" gives 10.
        var outStr = sb.ToString().TrimStart('0');
        return (outStr == "") ? "0" : outStr;
    }

    string Reverse(string s)
    {
        var arr = s.ToCharArray();
        Array.Reverse(arr);
        return new string(arr);
    }

    string TrimLeadingZeros(string s)
    {
        int i = 0;
        while (i < s.Length && s[i] == '0') i++;
        // Returns an empty string when every character is 0, which the caller turns into 0.
        return (i < s.Length) ? s.Substring(i) : "";
    }

    void ResetAll()
    {
        InputA.text = "";
        InputB.text = "";
        ClearAll();
    }
}
}
