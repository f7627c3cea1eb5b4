/*
 * Provides the shared base for the vector scenes: it stores the current IDimension and declares
 * the event handler and dimension setter that each scene supplies. DrawCoordinates maps an arrow's
 * head and nadir through the dimension, writes one, two or three components depending on the
 * dimension's runtime type, and places the value and A/op/B labels around the head.
 */
using UnityEngine;

public abstract class VectorDefinition : MonoBehaviour
{
    protected IDimension dimension;
    public abstract void DescribeVectorDefinition(PhysicsVector physicsVector);
    public abstract void SetDimension(IDimension dimension);
    public VectorDefinition(IDimension dimension)
    {
        this.dimension = dimension;
    }

    /// <summary>
    /// If the dimension matches none of the three types, the text is left as it was, but the labels
    /// are still moved.
    /// </summary>
    protected void DrawCoordinates(PhysicsVector physicsVector)
    {
        Vector3 headPosition = dimension.GetHeadPosition(physicsVector.headGO.transform.position);
        Vector3 nadirPosition = dimension.GetNadirPosition(physicsVector.nadirGO.transform.position);

        if (dimension is PhysicsVector1D)
        {
            physicsVector.headValue.text = string.Format("({0:0.00})", headPosition.x);
            physicsVector.nadirValue.text = string.Format("({0:0.00})", nadirPosition.x);
        }
        else if (dimension is PhysicsVector2D)
        {
            // Two decimals per component, so a head mapped to (2, 3, 0) reads "(2.00, 3.00)".
            physicsVector.headValue.text = string.Format("({0:0.00}, {1:0.00})", headPosition.x, headPosition.y);
            physicsVector.nadirValue.text = string.Format("({0:0.00}, {1:0.00})", nadirPosition.x, nadirPosition.y);
        }
        else if (dimension is PhysicsVector3D)
        {
            physicsVector.headValue.text = string.Format("({0:0.00}, {1:0.00}, {2:0.00})", headPosition.x, headPosition.y, headPosition.z);
            physicsVector.nadirValue.text = string.Format("({0:0.00}, {1:0.00}, {2:0.00})", nadirPosition.x, nadirPosition.y, nadirPosition.z);
        }


        // Head text sits 2.5 units to the right of the head; nadir text sits 2.5 to the right and
        // 0.5 below the nadir.
        physicsVector.headValue.transform.position = new Vector3(headPosition.x + 2.5f, headPosition.y, headPosition.z);
        physicsVector.nadirValue.transform.position = new Vector3(nadirPosition.x + 2.5f, nadirPosition.y - .5f, nadirPosition.z);

        // Define the vector information
        physicsVector.vectorLabelA.transform.position = new Vector3(headPosition.x, headPosition.y + 0.5f, headPosition.z);
        // The A, operator and B labels sit in a row 0.5 units above the head, with steps of 0.5
        // along x, so they read as one expression.
        physicsVector.vectorLabelOp.transform.position = new Vector3(headPosition.x + 0.5f, headPosition.y + 0.5f, headPosition.z);
        physicsVector.vectorLabelB.transform.position = new Vector3(headPosition.x +1f, headPosition.y + 0.5f, headPosition.z);
    }    
}
