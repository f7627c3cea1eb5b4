/// <summary>
/// Holds no data or behavior; SpectrumSettings only stores a reference.
/// </summary>
public class PostProcessProfile {
}
