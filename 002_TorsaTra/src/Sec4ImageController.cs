/*
 * Holds virtual and real image MirrorRay references and the current image type, which defaults to
 * Virtual.
 */
using UnityEngine;

public class Sec4ImageController : MonoBehaviour
{
    public string definition;
    public string realImageDef;
    public string virtualImageDef;

    [SerializeField] private MirrorRay virtualImage;
    [SerializeField] private MirrorRay realImage;
    [SerializeField] private ImageType imageType = ImageType.Virtual;

    public MirrorRay VirtualImage { get => virtualImage; }
    public MirrorRay RealImage { get => realImage; }
    public ImageType ImageType { get => imageType; }

    /// <summary>
    /// Only stores the value; the image objects are not changed here.
    /// </summary>
    public void SetCurrentImageType(ImageType newImageType)
    {
        imageType = newImageType;
    }
}
