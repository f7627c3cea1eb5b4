/// <summary>
/// A Formula-based section holding a definition and positive and negative charge texts, with no
/// behaviour of its own.
/// </summary>
public class Sec3ElectricFieldController : TelriRix.UI.Formula<ElectricFieldSolveType>
{
    public string definition;

    public string positiveDef;
    public string negativeDef;
}
