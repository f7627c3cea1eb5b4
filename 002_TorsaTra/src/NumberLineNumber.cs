/*
 * Shows a number on this object's mesh by rendering a UI Toolkit label into a texture. SetNumber
 * builds a white label that fills its parent, gets a new UIDocument from NewUIDocument, sizes that
 * document's root to 100 by 100 pixels and adds the label. NewUIDocument attaches the document to
 * this GameObject with panel settings created at runtime. Their target is a new 100 by 100 render
 * texture, which a Lit material also uses and which is put on the first MeshRenderer on this
 * object or its children. Each call adds another UIDocument and texture.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class NumberLineNumber : MonoBehaviour
{

    public UIDocument document;

    public int lineNumber;

    public void SetNumber(string number)
    {

        Label label = new Label();
        label.style.width = new StyleLength(new Length(100, LengthUnit.Percent));
        label.style.height = new StyleLength(new Length(100, LengthUnit.Percent));
        label.style.color = new StyleColor(Color.white);
        label.text = number;

        UIDocument newDocument = NewUIDocument(number);
        newDocument.rootVisualElement.style.width = new StyleLength(new Length(100, LengthUnit.Pixel));
        newDocument.rootVisualElement.style.height = new StyleLength(new Length(100, LengthUnit.Pixel));
        newDocument.rootVisualElement.Add(label);

    }

    private UIDocument NewUIDocument(string number)
    {

        UIDocument newDocument = gameObject.AddComponent<UIDocument>();


        PanelSettings ps = ScriptableObject.CreateInstance<PanelSettings>();
        Material mat = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        RenderTexture renderTexture = new RenderTexture(100, 100, 16, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm);
        renderTexture.Create();
        renderTexture.name = "Render Texture " + number;

        // The texture created above is made the active one; the material and panel use it, so the
        // panel's label is drawn on this object's mesh.
        RenderTexture.active = renderTexture;
        mat.mainTexture = renderTexture;
        // Queue 3000 is the start of Unity's transparent range, so the mesh draws after opaque
        // geometry.
        mat.renderQueue = 3000;

        ps.targetTexture = renderTexture;
        newDocument.panelSettings = ps;
        GetComponentInChildren<MeshRenderer>().material = mat;

        return newDocument;
    }
}
