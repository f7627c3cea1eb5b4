/*
 * Creates one IUIElement per UIRequestItem, pairing request i with slider i from a provider asked
 * for as many sliders as there are requests, and initialises each element from its request.
 */
using System;
using System.Collections.Generic;

public class UIFactory
{
    private Func<int, List<UISliders>> sliderProvider;

    public UIFactory(Func<int, List<UISliders>> sliderProvider)
    {
        this.sliderProvider = sliderProvider;
    }

    public List<IUIElement> CreateElements(List<UIRequestItem> requests)
    {
        var result = new List<IUIElement>();
        var sliders = sliderProvider(requests.Count);

        for (int i = 0; i < requests.Count; i++)
        {
            var req = requests[i];
            IUIElement element;

            switch (req.Type)
            {
                case UIRequestType.Slider:
                    element = new UISliderElement(sliders[i]);
                    break;
                // Any type other than Slider throws, so one unsupported request aborts the whole
                // list.
                default:
                    throw new Exception($"Unsupported UI type: {req.Type}");
            }
            element.Initialize(req);
            result.Add(element);
        }

        return result;
    }
}
