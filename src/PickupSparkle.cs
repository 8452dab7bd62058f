/*
 * Makes an occasional glint over a pickup sprite. Awake builds a hidden child SpriteRenderer, and
 * OnEnable schedules the first glint after a random delay. Update then alternates between waiting
 * and playing a glint. StartSparkle places each glint at a random spot on the source sprite, and
 * over its duration the glint fades, grows and spins.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(SpriteRenderer))]
public sealed class PickupSparkle : MonoBehaviour
{
    [SerializeField] private SpriteRenderer sourceRenderer;
    [SerializeField] private Sprite sparkleSprite;
    [SerializeField] private Material sparkleMaterial;
    [SerializeField] private Color sparkleColor = new(1f, 0.95f, 0.65f, 1f);
    [SerializeField, Min(0.01f)] private float sparkleDuration = 0.45f;
    [SerializeField, Min(0.01f)] private float maximumSize = 0.14f;
    [SerializeField] private float rotationSpeed = 180f;
    [SerializeField] private Vector2 intervalRange = new(2.5f, 5f);
    [SerializeField] private Vector2 firstDelayRange = new(0.4f, 2.5f);

    private SpriteRenderer _sparkleRenderer;
    /// <summary>
    /// A negative value means the component is waiting for _nextSparkleAt; otherwise it holds the
    /// time the current glint began.
    /// </summary>
    private float _sparkleStartedAt = -1f;
    private float _nextSparkleAt;

    private void Awake()
    {
        if (sourceRenderer == null)
        {
            sourceRenderer = GetComponent<SpriteRenderer>();
        }

        var renderObject = new GameObject("Sparkle");
        renderObject.layer = gameObject.layer;
        renderObject.transform.SetParent(transform, false);
        _sparkleRenderer = renderObject.AddComponent<SpriteRenderer>();
        _sparkleRenderer.sprite = sparkleSprite;
        _sparkleRenderer.sharedMaterial = sparkleMaterial;
        _sparkleRenderer.color = new Color(sparkleColor.r, sparkleColor.g, sparkleColor.b, 0f);
        _sparkleRenderer.enabled = false;
        CopySortingSettings();
    }

    private void OnEnable()
    {
        _sparkleStartedAt = -1f;
        _nextSparkleAt = Time.time + Random.Range(firstDelayRange.x, firstDelayRange.y);
        if (_sparkleRenderer != null) _sparkleRenderer.enabled = false;
    }

    private void Update()
    {
        if (_sparkleStartedAt < 0f)
        {
            if (Time.time >= _nextSparkleAt) StartSparkle();
            return;
        }

        // Progress runs from 0 to 1 over sparkleDuration: with a duration of 0.45 and 0.225 s
        // elapsed it is 0.5.
        float progress = (Time.time - _sparkleStartedAt) / sparkleDuration;
        if (progress >= 1f)
        {
            _sparkleRenderer.enabled = false;
            _sparkleStartedAt = -1f;
            _nextSparkleAt = Time.time + Random.Range(intervalRange.x, intervalRange.y);
            return;
        }

        // Brightness rises from 0 to 1 and back. At progress 0.5 the alpha is full and the size
        // reaches maximumSize; at either end the size is 0.35 of that.
        float brightness = Mathf.Sin(progress * Mathf.PI);
        _sparkleRenderer.color = new Color(sparkleColor.r, sparkleColor.g, sparkleColor.b, sparkleColor.a * brightness);
        _sparkleRenderer.transform.localScale = Vector3.one * GetScale(Mathf.Lerp(0.35f, 1f, brightness));
        _sparkleRenderer.transform.Rotate(0f, 0f, rotationSpeed * Time.deltaTime, Space.Self);
    }

    private void StartSparkle()
    {
        if (sourceRenderer.sprite == null || sparkleSprite == null)
        {
            // With nothing to place or draw, the next try waits the longest interval instead of
            // running every frame.
            _nextSparkleAt = Time.time + intervalRange.y;
            return;
        }

        Bounds bounds = sourceRenderer.sprite.bounds;
        var center = bounds.center;
        var halfSize = bounds.extents;

        // The offset stays within 65% of the half width on either side, and from 45% below to 65%
        // above the centre, so glints lean upward.
        _sparkleRenderer.transform.localPosition = new Vector3(
            center.x + Random.Range(-halfSize.x * 0.65f, halfSize.x * 0.65f),
            center.y + Random.Range(-halfSize.y * 0.45f, halfSize.y * 0.65f),
            0f);
        _sparkleRenderer.transform.localScale = Vector3.one * GetScale(0.35f);
        _sparkleRenderer.transform.localRotation = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
        CopySortingSettings();
        _sparkleRenderer.enabled = true;
        _sparkleStartedAt = Time.time;
    }

    private void CopySortingSettings()
    {
        _sparkleRenderer.sortingLayerID = sourceRenderer.sortingLayerID;
        // One sorting order above the source, so the glint draws on top; this is copied again at
        // each glint to follow any sorting change on the source.
        _sparkleRenderer.sortingOrder = sourceRenderer.sortingOrder + 1;
        _sparkleRenderer.maskInteraction = sourceRenderer.maskInteraction;
    }

    private float GetScale(float sizeFactor)
    {
        var spriteSize = sparkleSprite.bounds.size;
        float largestSide = Mathf.Max(spriteSize.x, spriteSize.y);
        // Returns the scale that makes the sprite's longest side equal maximumSize times the
        // factor: a 0.5-unit sprite with maximumSize 0.14 and factor 1 gives 0.28. A zero-size
        // sprite falls back to scale 1.
        return largestSide > 0f ? maximumSize * sizeFactor / largestSide : 1f;
    }
}
