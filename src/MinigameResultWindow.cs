using System;
using System.Collections.Generic;
using Core.Infrastructure.Foundation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The results of a forge minigame: the item, its quality, the record and the counts. The result is
/// registered with MinigameRecordStore when shown; closing the window hands control back through
/// the callback.
/// </summary>
public class MinigameResultWindow : Singleton<MinigameResultWindow>
{
    [SerializeField] private GameObject window;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private Image itemIcon;
    [SerializeField] private TMP_Text itemName;
    [SerializeField] private TMP_Text qualityText;
    [SerializeField] private TMP_Text recordText;
    [SerializeField] private GameObject newRecordBadge;
    [SerializeField] private Transform statsRoot;
    [SerializeField] private UIScope statTemplate;
    [SerializeField] private Button closeButton;

    private readonly List<GameObject> statRows = new List<GameObject>();
    private Action onClosed;
    private int shownFrame = -1;

    public bool IsOpen => window.activeSelf;

    private void Start()
    {
        statTemplate.gameObject.SetActive(false);
        closeButton.onClick.AddListener(Close);
        window.SetActive(false);
    }

    private void Update()
    {
        // The confirm press of the frame the window opened in is not read as closing it.
        if (IsOpen && Time.frameCount != shownFrame && InputS.ConsumeConfirmPressed())
            Close();
    }

    protected override void OnDestroy()
    {
        UIKeyboardNavigation.Close(this);
        base.OnDestroy();
    }

    /// <summary>
    /// Showing a new result while one is open closes the old one first, so its callback still runs.
    /// </summary>
    public void Show(MinigameResultData data, Action closed)
    {
        if (data == null)
            return;

        if (IsOpen)
            Close();

        MinigameRecordResult record = MinigameRecordStore.Register(data.MinigameType, data.QualityScore);
        CraftQuality quality = CraftQualityUtility.FromScore(data.QualityScore);

        onClosed = closed;
        shownFrame = Time.frameCount;
        window.SetActive(true);
        titleText.text = GetTitle(data.MinigameType);
        itemIcon.sprite = data.ResultItem != null ? data.ResultItem.Icon : null;
        itemIcon.enabled = itemIcon.sprite != null;
        itemName.text = data.ResultItem != null ? data.ResultItem.Title : "";
        qualityText.text = $"КАЧЕСТВО  <color={quality.GetColor()}>{record.CurrentPercent}% — {quality.GetDisplayName()}</color>";
        recordText.text = $"РЕКОРД  {record.BestPercent}%";
        newRecordBadge.SetActive(record.IsNewRecord);
        RebuildStats(data.Stats);

        if (SoundManager.I != null && SoundManager.I.HasSound(SoundID.CraftComplete))
            SoundManager.I.PlaySound(SoundID.CraftComplete);

        UIKeyboardNavigation.Open(this, window, Close, closeButton);
    }

    public void Close()
    {
        if (!IsOpen)
            return;

        UIKeyboardNavigation.Close(this);
        window.SetActive(false);

        // Cleared before the call, so a callback that shows another result keeps its own.
        Action closed = onClosed;
        onClosed = null;
        closed?.Invoke();
    }

    private void RebuildStats(IReadOnlyList<MinigameResultStat> stats)
    {
        foreach (GameObject row in statRows)
        {
            // Deactivated first because Destroy only takes effect at the end of the frame.
            row.SetActive(false);
            Destroy(row);
        }

        statRows.Clear();

        foreach (MinigameResultStat stat in stats)
        {
            UIScope row = Instantiate(statTemplate, statsRoot);
            row.gameObject.SetActive(true);
            row.Text("Label").text = stat.Label;
            row.Text("Value").text = stat.Value;
            statRows.Add(row.gameObject);
        }
    }

    private static string GetTitle(ForgeMinigameType minigameType) => minigameType switch
    {
        ForgeMinigameType.Oven => "ПЛАВКА ЗАВЕРШЕНА",
        ForgeMinigameType.Anvil => "КОВКА ЗАВЕРШЕНА",
        ForgeMinigameType.Workbench => "СБОРКА ЗАВЕРШЕНА",
        _ => "ЗАТОЧКА ЗАВЕРШЕНА",
    };
}
