/*
 * Holds the Text that shows money; it has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoneyDisplay : MonoBehaviour
{
    public Text MoneyText;
}
