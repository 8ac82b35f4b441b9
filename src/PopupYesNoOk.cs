/*
 * Declares an SPController subclass that adds no members of its own.
 */
using static Protocol;
using UnityEngine;
using UnityEngine.UI;

public class PopupYesNoOk : SPController
{
}
