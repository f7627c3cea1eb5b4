/*
 * Builds the input and output UI for one formula from a FormulaUIRequest. The UIFactory turns each
 * input request into an element, and the text provider supplies the output text objects. Render
 * then writes the result's calculation string and result string into those outputs. Build must run
 * before any value is read or bound, because the index-based accessors use the element list it
 * creates.
 */
using System;
using System.Collections.Generic;

public class MathUIRenderer
{
    private UIFactory factory;
    private Func<int, List<UITMPTextGUIs>> textProvider;
    private List<IUIElement> elements = new List<IUIElement>();
    private List<UITextElement> outputTexts = new List<UITextElement>();


    public MathUIRenderer(UIFactory factory, Func<int, List<UITMPTextGUIs>> textProvider)
    {
        this.factory = factory;
        this.textProvider = textProvider;
    }

    public void Build(FormulaUIRequest request)
    {
        ResetUI();

        // 1. Create Input UI
        elements = factory.CreateElements(request.Inputs);

        // 2. Create Output UI
        BuildOutputs(request.OutputTextCount);
    }

    private void ResetUI()
    {
        foreach (var ui in elements)
            ui.SetActive(false);

        foreach (var output in outputTexts)
            output.SetActive(false);

        // Output wrappers are dropped after being hidden, while the input list is replaced by the
        // factory's new list in Build.
        outputTexts.Clear();
    }

    private void BuildOutputs(int count)
    {
        // The provider must return at least count texts, or the indexing below throws.
        var texts = textProvider(count);

        for (int i = 0; i < count; i++)
        {
            var element = new UITextElement(texts[i]);
            element.SetActive(true);
            outputTexts.Add(element);
        }
    }

    public void BindValueChanged(int index, Action<float> callback)
    {
        elements[index].Bind(callback);
    }

    public float GetValue(int index)
    {
        return elements[index].GetValue();
    }
    public int GetInputCount()
    {
        return elements.Count;
    }
    /// <summary>
    /// Slot 0 gets the calculation text and slot 1 the result text; if there are fewer slots, the
    /// missing ones are skipped.
    /// </summary>
    public void Render(FormulaResult result)
    {
        if (outputTexts.Count > 0)
            outputTexts[0].SetText(result.CalculationText);

        if (outputTexts.Count > 1)
            outputTexts[1].SetText(result.ResultText);
    }
}
