/*
 * Holds the second law's statement texts and a billiard controller reference, with no behaviour.
 */
using UnityEngine;

public class SecondLawOfThermodynamics : MonoBehaviour
{
    public string statement;
    public string carnotsStatement;
    public string plancksStatement;
    public string clausiusStatement;
    public string kelvinsStatement;

    public BilliardController billiardController;
}
