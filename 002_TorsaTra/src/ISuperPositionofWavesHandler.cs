/// <summary>
/// Exposes a SuperPositionofWaves reference and a SetStop whose default body does nothing.
/// </summary>
public interface ISuperPositionofWavesHandler
{
	public SuperPositionofWaves SuperPositionofWaves
    { 
        get; 
    }

    public void SetStop(bool value)
    {
        
    }
}
