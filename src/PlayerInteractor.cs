/*
 * Each frame the player's box of reach is scanned for trigger and solid colliders, and the nearest
 * usable interactable is picked, measured from its collider's centre. Its prompt is shown only
 * when the target changes. TryInteract runs the same scan again and uses the target it finds.
 */
using System.Collections.Generic;
using GamePlay.Interaction;
using TMPro;
using UnityEngine;

/// <summary>
/// Finds the nearest interactable object within reach of the player, shows its prompt and uses
/// it on Interact.
/// </summary>
public class PlayerInteractor : MonoBehaviour
{
    private const string PromptPrefix = "{input:Interact} ";

    [SerializeField] private Vector2 reach = new Vector2(1.6f, 1.6f);
    [SerializeField] private TMP_Text promptText;

    private readonly List<Collider2D> hits = new List<Collider2D>();
    private IInteractable shownTarget;

    public bool TryInteract()
    {
        IInteractable target = FindTarget();
        return target != null && target.Interact(gameObject);
    }

    private void Update()
    {
        if (promptText == null)
            return;

        IInteractable target = FindTarget();
        // An unchanged target skips the reformat, so the prompt text is rebuilt only when the
        // target changes.
        if (target == shownTarget)
            return;

        shownTarget = target;
        if (target != null)
            promptText.text = InputPromptFormatter.Format(PromptPrefix + target.InteractionPrompt);
        promptText.gameObject.SetActive(target != null);
    }

    private IInteractable FindTarget()
    {
        var filter = new ContactFilter2D { useTriggers = true };
        Physics2D.OverlapBox(transform.position, reach, 0f, filter, hits);

        IInteractable best = null;
        float bestSqrDistance = float.MaxValue;
        foreach (Collider2D hit in hits)
        {
            IInteractable candidate = hit.GetComponentInParent<IInteractable>();
            // Colliders under the player's own transform are skipped, so the player never targets
            // itself.
            if (candidate == null || !candidate.IsInteractable || hit.transform.IsChildOf(transform))
                continue;

            // Distance ignores z. With equal distances the earlier hit wins, because the
            // comparison is strict.
            float sqrDistance = ((Vector2)(hit.bounds.center - transform.position)).sqrMagnitude;
            if (sqrDistance < bestSqrDistance)
            {
                bestSqrDistance = sqrDistance;
                best = candidate;
            }
        }

        return best;
    }
}
