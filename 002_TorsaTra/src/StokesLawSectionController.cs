/*
 * Prepares a falling-sphere scene. On enable, the sphere is held kinematic and each child atom is
 * recorded, faded to alpha 0.3, given gravity and linear damping of 50, and has its AtomController
 * disabled. StartSimulation hands the sphere to physics. ResetSimulation puts it back at
 * initPosition, holds it again and returns each atom to its recorded position by index.
 */
using System.Collections.Generic;
using UnityEngine;

public class StokesLawSectionController : MonoBehaviour
{
    public GameObject sphereGO;
    public Vector3 initPosition;
    private List<Vector3> atomPositions;
    private AtomController[] atoms;

    public string stokesLaw;
    public string terminalVelocity;

    private void OnEnable()
    {
        // Positions are recaptured on each enable, so a reset returns the atoms to where they were
        // at the last enable.
        atomPositions = new List<Vector3>();
        Rigidbody rb = sphereGO.GetComponent<Rigidbody>();
        rb.isKinematic = true;
        atoms = GetComponentsInChildren<AtomController>();
        foreach (AtomController atomController in atoms)
        {
            atomPositions.Add(atomController.gameObject.transform.position);
            Rigidbody rigidbody = atomController.gameObject.GetComponent<Rigidbody>();
            // Reading .material gives each atom its own material copy, so the fade does not change
            // the shared material.
            Material material = atomController.GetComponentInChildren<MeshRenderer>().material;
            material.color = new Color(material.color.r, material.color.g, material.color.b, 0.3f);
            rigidbody.useGravity = true;
            rigidbody.linearDamping = 50;
            atomController.enabled = false;
        }
    }

    public void StartSimulation()
    {
        Rigidbody rb = sphereGO.GetComponent<Rigidbody>();
        rb.isKinematic = false;
    }

    public void ResetSimulation()
    {
        sphereGO.transform.position = initPosition;
        Rigidbody rb = sphereGO.GetComponent<Rigidbody>();
        rb.isKinematic = true;
        if (atoms != null)
        {
            for (int i = 0; i < atoms.Length && i < atomPositions.Count; i++)
            {
                atoms[i].gameObject.transform.position = atomPositions[i];
            }
        }
    }
}
