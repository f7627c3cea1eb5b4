/*
 * Contracts for calculation strategies that compute into ThermalData and report formula text,
 * result text and font size; visualizers that apply ThermalData; transformer strategies that solve
 * a VarKey target from TransformerData and return a string; and a camera setup and rotation hook.
 */
using _TALTANOR.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode;
using _TALTANOR.Script.Physic.Chapter12;

namespace _SSC.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode
{
    public interface ICalculationStrategy
    {
        void Calculate(ThermalData data);
        void UpdateUIState(ThermalUIManager uiManager);
        string GetFormulaString(ThermalData data);
        string GetResultString(ThermalData data);
        float GetFontSize();
    }

    public interface IVisualizer
    {
        void Apply(ThermalData data);
    }
}

namespace _SSC.Script.Physic.Chapter12
{
    public enum GroupType { V, N, I }

    public interface ITransformerStrategy
    {
        string ModeId { get; }
        string Formula { get; }
        VarKey[] SupportedVariables { get; }
        string Calculate(TransformerData data, VarKey target);
    }

    /// <summary>
    /// There are six targets, and SupportedVariables lists which of them a given strategy can
    /// solve.
    /// </summary>
    public enum VarKey { Vp, Vs, Np, Ns, Ip, Is }
}

namespace _SSC.Script.Physic.Chapter2Motion
{
    public interface ISetableCinemachineCamera
    {
        void SetupCamera(int index);
        void CameraRotateController(float currentVel);
    }
}
