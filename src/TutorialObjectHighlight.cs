/*
 * Marks an object for the tutorial by pulsing its sprite renderers toward an orange tint and
 * placing a screen-space arrow above it. The static Show methods add the component if needed and
 * return a disposable scope. Open scopes are counted, so overlapping requests share one highlight,
 * and disposing the last scope restores the saved colors and hides the arrow. While any request is
 * open, Update tints the renderers and LateUpdate keeps the arrow above their combined bounds,
 * clamped inside the viewport.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class TutorialObjectHighlight : MonoBehaviour
{
    private static readonly Color HighlightColor = new(1f, 0.68f, 0f);
    /// <summary>
    /// Sine argument uses unscaled time, so the pulse continues while Time.timeScale is 0. The
    /// blend swings between 0.2 and 0.65 of the way toward HighlightColor.
    /// </summary>
    private const float PulseSpeed = 4f;
    private const float MinimumBlend = 0.2f;
    private const float MaximumBlend = 0.65f;

    /// <summary>
    /// Counts open Show scopes. Only the change from 0 to 1 captures colors and builds the arrow,
    /// and only the return to 0 restores them.
    /// </summary>
    private int activeRequests;
    private GameObject arrowCanvas;
    private Canvas arrowCanvasComponent;
    private RectTransform arrow;
    private Camera worldCamera;
    private SpriteRenderer[] renderers = Array.Empty<SpriteRenderer>();
    private Color[] originalColors = Array.Empty<Color>();

    private void LateUpdate()
    {
        // Nothing to place when no request is open or no arrow has been built.
        if (activeRequests <= 0 || arrow == null)
        {
            return;
        }

        if (worldCamera == null)
        {
            worldCamera = Camera.main;
        }

        // With no main camera there is nothing to project through, so the arrow is hidden.
        if (worldCamera == null)
        {
            arrowCanvas.SetActive(false);
            return;
        }

        // The sprite's artwork leaves visible padding; use its rendered footprint
        // instead of the component's logical pivot when choosing the arrow anchor.
        Vector3 anchor = transform.position;
        Bounds visualBounds = new(anchor, Vector3.zero);
        bool hasVisual = false;

        // Unions the bounds of enabled renderers on active objects only. The first match replaces
        // the zero-size box at the pivot, so that box never enlarges the result.
        foreach (SpriteRenderer renderer in renderers)
        {
            if (renderer != null && renderer.enabled && renderer.gameObject.activeInHierarchy)
            {
                if (!hasVisual)
                {
                    visualBounds = renderer.bounds;
                }
                else
                {
                    visualBounds.Encapsulate(renderer.bounds);
                }

                hasVisual = true;
            }
        }

        if (hasVisual)
        {
            // Top-centre of the combined bounds, so the arrow sits just above the visible sprite.
            anchor = new Vector3(visualBounds.center.x, visualBounds.max.y, visualBounds.center.z);
        }

        Vector3 screenPosition = worldCamera.WorldToScreenPoint(anchor);
        // z is depth in front of the camera. A point behind it (z <= 0) would project mirrored, so
        // the arrow is hidden instead.
        arrowCanvas.SetActive(screenPosition.z > 0f);

        if (screenPosition.z <= 0f)
        {
            return;
        }

        // Sizes are authored for a 720-pixel-tall screen and only scale up: 1080 px gives 1.5,
        // while anything below 720 stays at 1.
        float scale = Mathf.Max(1f, Screen.height / 720f);
        Rect viewport = worldCamera.pixelRect;
        float margin = 28f * scale;
        // Aims 30 px above the anchor, bobbing ±4 px with the same pulse, all multiplied by scale.
        // At scale 1.5 this ranges from 39 to 51 px above.
        Vector2 desired = (Vector2)screenPosition + Vector2.up * (30f + Mathf.Sin(Time.unscaledTime * PulseSpeed) * 4f) * scale;
        Vector2 clampedPosition = new(
            Mathf.Clamp(desired.x, viewport.xMin + margin, viewport.xMax - margin),
            Mathf.Clamp(desired.y, viewport.yMin + margin, viewport.yMax - margin));
        // If clamping moved the point by more than 1 px, the target is near or past the edge, so
        // the arrow points from its clamped spot toward the target. Otherwise it points straight
        // down.
        Vector2 direction = (desired - clampedPosition).sqrMagnitude > 1f
            ? (Vector2)screenPosition - clampedPosition
            : Vector2.down;
        // ScreenPointToLocalPointInRectangle needs a null camera for overlay canvases and the
        // canvas camera in other modes.
        Camera eventCamera = arrowCanvasComponent.renderMode == RenderMode.ScreenSpaceOverlay
            ? null
            : arrowCanvasComponent.worldCamera;

        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                arrowCanvas.transform as RectTransform,
                clampedPosition,
                eventCamera,
                out Vector2 localPosition))
        {
            // Snaps the arrow to whole local units.
            arrow.anchoredPosition = new Vector2(Mathf.Round(localPosition.x), Mathf.Round(localPosition.y));
        }

        arrow.sizeDelta = new Vector2(24f, 32f) * scale;
        // For the default Vector2.down, Atan2 gives -90°, so the rotation is 0. The unrotated
        // arrow therefore points down, and other directions turn it from there.
        arrow.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90f);
    }

    private void CreateArrow()
    {
        // Later highlight sessions reuse the existing canvas and just reactivate it.
        if (arrowCanvas != null)
        {
            arrowCanvas.SetActive(true);
            return;
        }

        Canvas parentCanvas = FindLowestScreenCanvas();
        arrowCanvas = new GameObject(
            "TutorialDirectionCanvas",
            typeof(RectTransform),
            typeof(Canvas));
        arrowCanvasComponent = arrowCanvas.GetComponent<Canvas>();
        // Match an existing screen-space canvas when one exists; otherwise fall back
        // to a screen-space overlay.
        arrowCanvasComponent.renderMode = parentCanvas != null
            ? parentCanvas.renderMode
            : RenderMode.ScreenSpaceOverlay;
        // Stay on the lowest screen canvas. Changing this would draw the arrow above
        // unrelated interface windows, including pause menus.
        arrowCanvasComponent.sortingOrder = short.MinValue;

        if (parentCanvas != null)
        {
            // Copies layer, camera, plane distance, sorting layer and display so the new canvas
            // renders alongside the canvas it matches.
            arrowCanvas.layer = parentCanvas.gameObject.layer;
            arrowCanvasComponent.worldCamera = parentCanvas.worldCamera;
            arrowCanvasComponent.planeDistance = parentCanvas.planeDistance;
            arrowCanvasComponent.sortingLayerID = parentCanvas.sortingLayerID;
            arrowCanvasComponent.targetDisplay = parentCanvas.targetDisplay;
        }

        // A missing asset or sprite still builds the arrow, only with no sprite, and logs an
        // error.
        TutorialVisualSettings visuals = Resources.Load<TutorialVisualSettings>("TutorialVisualSettings");
        Sprite arrowSprite = visuals != null ? visuals.DirectionArrow : null;

        GameObject arrowObject = new(
            "Arrow",
            typeof(RectTransform),
            typeof(Image),
            typeof(Outline));
        arrow = (RectTransform)arrowObject.transform;
        arrow.SetParent(arrowCanvas.transform, false);
        arrowObject.layer = arrowCanvas.layer;

        Image image = arrowObject.GetComponent<Image>();
        // The arrow takes no raycasts, so it never blocks clicks on interface beneath it.
        image.raycastTarget = false;
        image.color = Color.white;
        image.sprite = arrowSprite;
        image.preserveAspect = true;
        if (arrowSprite == null)
        {
            Debug.LogError("Tutorial direction arrow sprite is missing.");
        }

        Outline outline = arrowObject.GetComponent<Outline>();
        outline.effectColor = new Color(0.15f, 0.08f, 0.03f, 1f);
        outline.effectDistance = new Vector2(2f, -2f);
    }

    /// <summary>
    /// Returns the active root screen-space canvas with the smallest sortingOrder, or null when
    /// none exists. On ties the first one found wins, and FindObjectsSortMode.None leaves that
    /// order unspecified.
    /// </summary>
    private static Canvas FindLowestScreenCanvas()
    {
        Canvas lowest = null;

        // Ignore world-space canvases; only screen canvases can host the arrow.
        foreach (Canvas canvas in FindObjectsByType<Canvas>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            // Only root canvases are considered; nested canvases are skipped.
            if (canvas.isRootCanvas && canvas.renderMode != RenderMode.WorldSpace
                && (lowest == null || canvas.sortingOrder < lowest.sortingOrder))
            {
                lowest = canvas;
            }
        }

        return lowest;
    }

    public static IDisposable Show(Component target)
    {
        // A null component yields the shared no-op scope, so callers can always dispose the
        // result.
        return target != null ? Show(target.gameObject) : EmptyScope.Instance;
    }

    public static IDisposable Show(GameObject target)
    {
        if (target == null)
        {
            return EmptyScope.Instance;
        }

        // Reuses an existing highlight on the object, so repeated Show calls add to one request
        // count.
        TutorialObjectHighlight highlight = target.GetComponent<TutorialObjectHighlight>();
        if (highlight == null)
        {
            highlight = target.AddComponent<TutorialObjectHighlight>();
        }

        highlight.Begin();
        return new HighlightScope(highlight);
    }

    private void Update()
    {
        if (activeRequests <= 0)
        {
            return;
        }

        // Maps the sine from [-1,1] to [0,1]. For example, a pulse of 0.5 gives a blend of 0.425.
        float pulse = (Mathf.Sin(Time.unscaledTime * PulseSpeed) + 1f) * 0.5f;
        float blend = Mathf.Lerp(MinimumBlend, MaximumBlend, pulse);
        for (int index = 0; index < renderers.Length; index++)
        {
            SpriteRenderer renderer = renderers[index];
            if (renderer == null)
            {
                continue;
            }

            Color original = originalColors[index];
            Color highlighted = HighlightColor;
            // Keeps each renderer's own alpha, so tinting never changes its transparency.
            highlighted.a = original.a;
            renderer.color = Color.Lerp(original, highlighted, blend);
        }
    }

    /// <summary>
    /// Leaves activeRequests unchanged, so tinting and arrow placement resume if the component is
    /// re-enabled while scopes are still open.
    /// </summary>
    private void OnDisable()
    {
        RestoreColors();
        if (arrowCanvas != null)
        {
            arrowCanvas.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        RestoreColors();
        if (arrowCanvas != null)
        {
            // The canvas is a separate root object and is not destroyed with this component unless
            // destroyed here.
            Destroy(arrowCanvas);
        }
    }

    private void Begin()
    {
        // Only the first open request does setup; later ones just add to the count.
        activeRequests++;
        if (activeRequests > 1)
        {
            return;
        }

        CreateArrow();
        // Includes inactive children so their colors are saved too. The list stays fixed until the
        // next first request.
        renderers = GetComponentsInChildren<SpriteRenderer>(includeInactive: true);
        originalColors = new Color[renderers.Length];
        for (int index = 0; index < renderers.Length; index++)
        {
            if (renderers[index] != null)
            {
                originalColors[index] = renderers[index].color;
            }
        }
    }

    private void End()
    {
        // Clamped at zero so a surplus End cannot drive the count negative.
        activeRequests = Mathf.Max(0, activeRequests - 1);
        if (activeRequests == 0)
        {
            RestoreColors();
            if (arrowCanvas != null)
            {
                arrowCanvas.SetActive(false);
            }
        }
    }

    private void RestoreColors()
    {
        // Lengths differ only if the arrays were not captured together, in which case indices
        // would not line up.
        if (renderers.Length != originalColors.Length)
        {
            return;
        }

        for (int index = 0; index < renderers.Length; index++)
        {
            if (renderers[index] != null)
            {
                renderers[index].color = originalColors[index];
            }
        }
    }

    private sealed class HighlightScope : IDisposable
    {
        private TutorialObjectHighlight highlight;

        public HighlightScope(TutorialObjectHighlight highlight)
        {
            this.highlight = highlight;
        }

        public void Dispose()
        {
            // Clearing the reference makes a second Dispose a no-op, so one scope never releases
            // two requests.
            if (highlight == null)
            {
                return;
            }

            highlight.End();
            highlight = null;
        }
    }

    private sealed class EmptyScope : IDisposable
    {
        public static readonly EmptyScope Instance = new();
        public void Dispose() { }
    }
}
