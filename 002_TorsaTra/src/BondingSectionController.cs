/*
 * Shows one of four bond demonstrations at a time by activating its object and recording it in
 * currentState, and manages a periodic table scene loaded additively on top of the current one.
 * Enabling loads that scene and sets the main camera's field of view, and disabling unloads it.
 * Each Show method sets the camera projection, unloads the table, deactivates the other three
 * objects and then activates its own.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BondingSectionController : MonoBehaviour
{
    public enum States
    {
        IONIC_BOND, COVALENT_BOND, METALLIC_BOND, VANDER_WAALS_BOND
    }

    public string periodicTableSceneName;

    public IonicBondController ionicBondController;

    public CovalentBondController covalentBondController;

    public GameObject ionicBondGO;
    public GameObject covalentBondGO;
    public GameObject metallicBondGO;
    public GameObject vanderWaalsBondGO;

    public string ionicBondDefinition;
    public string covalentBondDefinition;
    public string metallicBondDefinition;
    public string vanderWaalsBondDefinition;

    public States currentState;

    /// <summary>
    /// Cached from Camera.main on enable; the field of view change and every Show method act on
    /// this reference.
    /// </summary>
    Camera mainCamera;
    
    private void OnEnable()
    {
        mainCamera=Camera.main;
       
        LoadPeriodicTable();

        mainCamera.fieldOfView = 61;
    }

    private void OnDisable()
    {
        UnloadPeriodicTable();
    }

    public void LoadPeriodicTable()
    {      
        // Load additive scene only if it's not already loaded
        if (!IsSceneLoaded(periodicTableSceneName))
        {
            // LoadScene completes on the following frame, so IsSceneLoaded still reports false
            // until then.
            SceneManager.LoadScene(periodicTableSceneName, LoadSceneMode.Additive);
        }
    }

    public void UnloadPeriodicTable()
    {
        if (IsSceneLoaded(periodicTableSceneName))
        {
            // Unloading runs asynchronously; the scene stays listed as loaded until the operation
            // completes.
            SceneManager.UnloadSceneAsync(periodicTableSceneName);
        }
    }

    internal void ShowIonicBond()
    {
        mainCamera.orthographic = false;
        UnloadPeriodicTable();

        currentState = States.IONIC_BOND;
        covalentBondGO.SetActive(false);
        metallicBondGO.SetActive(false);
        vanderWaalsBondGO.SetActive(false);
        ionicBondGO.SetActive(true);
    }

    public void ShowCovalentBond()
    {
        mainCamera.orthographic = false;
        UnloadPeriodicTable();

        currentState = States.COVALENT_BOND;
        ionicBondGO.SetActive(false);
        metallicBondGO.SetActive(false);
        vanderWaalsBondGO.SetActive(false);
        covalentBondGO.SetActive(true);
    }

    public void ShowMetallicBond()
    {
        // Only the metallic bond view uses an orthographic projection; the other three Show
        // methods set perspective.
        mainCamera.orthographic = true;
        UnloadPeriodicTable();

        currentState = States.METALLIC_BOND;
        ionicBondGO.SetActive(false);
        covalentBondGO.SetActive(false);
        vanderWaalsBondGO.SetActive(false);
        metallicBondGO.SetActive(true);
    }

    public void ShowVanderWaalsBond()
    {
        mainCamera.orthographic = false;
        UnloadPeriodicTable();

        currentState = States.VANDER_WAALS_BOND;
        ionicBondGO.SetActive(false);
        metallicBondGO.SetActive(false);
        covalentBondGO.SetActive(false);
        vanderWaalsBondGO.SetActive(true);
    }

    bool IsSceneLoaded(string sceneName)
    {
        // GetSceneByName searches only the scenes currently loaded and returns an invalid Scene,
        // whose isLoaded is false, when none matches.
        Scene scene=SceneManager.GetSceneByName(sceneName);
        return scene.isLoaded;
    }
}
