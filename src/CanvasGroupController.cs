/*
 * Shows or hides a UI CanvasGroup, switching its opacity, raycast blocking and interactivity
 * together.
 */
using UnityEngine;

public class CanvasGroupController : MonoBehaviour
{
    private CanvasGroup group;

    private void Start()
    {
        group = GetComponent<CanvasGroup>();
    }

    private void Update()
    {
        
    }

    /// <summary>
    /// Needs Start to have run first, since Start is where the CanvasGroup is cached.
    /// </summary>
    public void SetIsActive(bool isActive)
    {
        if (isActive)
            group.alpha = 1f;
        else
            group.alpha = 0f;

        group.blocksRaycasts = isActive;
        group.interactable = isActive;
        group.ignoreParentGroups = isActive;



    }
}
