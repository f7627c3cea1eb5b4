using System;
using UnityEngine;

/// <summary>
/// Hands a chapter's PDF setup to the chapter's navigation (BottomTabController,
/// ChapterUIDocManagerParent) once it is ready: at Start, with the PdfDynamicSetup on this object.
/// </summary>
public class ChapterAPIManager : MonoBehaviour
{
    [SerializeField] private PdfDynamicSetup pdfDynamicSetup;

    public event Action<PdfDynamicSetup> OnPdfSetupComplete;

    private void Start()
    {
        if (pdfDynamicSetup == null)
            pdfDynamicSetup = GetComponent<PdfDynamicSetup>();
        if (pdfDynamicSetup != null)
            OnPdfSetupComplete?.Invoke(pdfDynamicSetup);
    }
}
