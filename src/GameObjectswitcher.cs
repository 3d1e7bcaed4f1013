/*
 * Activates or deactivates its game object once, in Awake, depending on whether the detected video
 * chip type matches the configured one. EnableFor keeps the object active only on that chip,
 * DisableFor only on other chips, and DoNothing leaves it as authored.
 */
using UnityEngine;

public class GameObjectSwitcher : MonoBehaviour
{
    public enum Conditions
    {
        DoNothing,
        EnableFor,
        DisableFor
    }
    public Conditions condition = Conditions.DoNothing;
    public VideoChipTypes videoChip;
    public bool recursive = false;

    void Awake()
    {
        bool isActive = false;
        switch(condition)
        {
            case Conditions.DoNothing:
            {
                // Returning here skips the activation step below, so the object's active state is
                // not touched.
                return;
            }
            case Conditions.EnableFor:
            {
                isActive = (videoChip == VideoChip.getType);
                break;
            }
            case Conditions.DisableFor:
            {
                isActive = (videoChip != VideoChip.getType);
                break;
            }
        }

        // With recursive set, the state is applied to every child in the hierarchy too.
        if (recursive)
            transform.gameObject.SetActiveRecursively(isActive);
        else
            transform.gameObject.active = isActive;
    }
}
