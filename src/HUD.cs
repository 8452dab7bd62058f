/*
 * Scene-wide HUD reached through Singleton<HUD>. It shows, hides and fills the held-building
 * counter, the lantern gauge and the depth readout. Mine-run summary and mine-rescue calls are
 * passed on to their own components.
 */
using Core.Infrastructure.Foundation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HUD : Singleton<HUD>
{
    [SerializeField] private GameObject playerBuilding;
    [SerializeField] private Image playerBuildingImage;
    [SerializeField] private TMP_Text playerBuildingCount;

    [Header("Lantern")]
    [SerializeField] private GameObject lantern;
    [SerializeField] private Image lanternFill;
    [SerializeField] private TMP_Text lanternTime;

    [Header("Depth")]
    [SerializeField] private GameObject depth;
    [SerializeField] private TMP_Text depthValue;

    [Header("Mine Run Summary")]
    [SerializeField] private MineRunSummaryWindow mineRunSummary;

    [Header("Mine Rescue")]
    [SerializeField] private MineRescueUI mineRescue;

    /// <summary>
    /// Sets visibility, sprite and count in one call; the separate setters below change each part
    /// on its own.
    /// </summary>
    public void ShowPlayerBuilding(Sprite sprite, int count)
    {
        playerBuilding.SetActive(true);
        playerBuildingImage.sprite = sprite;
        playerBuildingCount.text = count.ToString();
        // preserveAspect keeps building sprites of different shapes from being stretched to the
        // image rect.
        playerBuildingImage.preserveAspect = true;
    }

    public void HidePlayerBuilding()
    {
        playerBuilding.SetActive(false);
    }

    public void ShowPlayerBuilding()
    {
        playerBuilding.SetActive(true);
    }

    public void SetPlayerBuildingImage(Sprite sprite)
    {
        playerBuildingImage.sprite = sprite;
    }

    public void SetPlayerBuildingCount(int count)
    {
        playerBuildingCount.text = count.ToString();
    }

    /// <summary>
    /// fill is clamped to 0..1 for the image; seconds and level are printed as given, so level 2
    /// with 45 seconds reads "УР. 2  45с".
    /// </summary>
    public void ShowLantern(float fill, int seconds, int level)
    {
        lantern.SetActive(true);
        lanternFill.fillAmount = Mathf.Clamp01(fill);
        lanternTime.text = $"УР. {level}  {seconds}с";
    }

    public void HideLantern()
    {
        lantern.SetActive(false);
    }

    public void ShowDepth()
    {
        depth.SetActive(true);
    }

    public void HideDepth()
    {
        depth.SetActive(false);
    }

    public void SetDepth(int meters)
    {
        // Negative depth is shown as 0.
        depthValue.text = $"{Mathf.Max(0, meters)} м";
    }

    public void ShowMineRunSummary(
        System.Collections.Generic.IReadOnlyDictionary<Item, int> collectedResources,
        int runDepth,
        int allTimeMaxDepth,
        bool isNewRecord)
    {
        // The run data is passed straight to the summary window.
        mineRunSummary.Show(collectedResources, runDepth, allTimeMaxDepth, isNewRecord);
    }

    public void ShowMineRescue()
    {
        mineRescue.Show();
    }

    public void HideMineRescue()
    {
        mineRescue.Hide();
    }

    public void OpenMineRescueConfirmation()
    {
        // Only forwards the request; whether a confirmation opens is up to the rescue UI.
        mineRescue.TryOpenConfirmation();
    }
}
