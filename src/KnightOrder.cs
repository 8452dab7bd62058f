/*
 * Plays the knight's sharpening story order. A dull sword must be placed in storage before the
 * order can start, and the grindstone is highlighted until the order is ready. If storage is full,
 * the cutscene waits for a free slot. If the sword was added here and the order then fails to
 * start, the sword is removed again. Once the order is ready, the counter is highlighted while
 * waiting for completion, and then quality, grindstone mistakes and reward are reported. Input is
 * blocked during dialogue and released before each player phase and on the exits that follow a
 * block.
 */
using Core.Foundation;
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using GamePlay;
using UnityEngine;

public class KnightOrder : AbstractCutscene
{
    private const string HighlightColor = "#F2C94C";
    private const string ActionColor = "#6FCF97";

    [Header("Sharpening Order")]
    [SerializeField]
    private CraftOrder sharpeningOrder;

    [SerializeField]
    private Item dullSword;

    [SerializeField]
    private Building grindstoneBuilding;

    protected override async UniTask PlayCutscene()
    {
        // The cutscene, dialogue included, is skipped entirely when no grindstone is found or a
        // serialized reference is unset.
        Grindstone grindstone = FindGrindstone();
        if (grindstone == null || sharpeningOrder == null || dullSword == null) return;

        Singleton<PlayerInputController>.I.SetBlockInput(true);
        Singleton<CharacterActions>.I.Stop();

        await Singleton<DialogueService>.I.Say(
            Actor.Knight,
            $"После вчерашней битвы мой <color={HighlightColor}>меч</color> стал тупее нашего знаменосца. " +
            "Говорят, у вас есть точильный круг.");
        await Singleton<DialogueService>.I.Say(
            Actor.Oakling,
            "Есть. Ещё пахнет песчаником, долгами и свежей постройкой.");
        await Singleton<DialogueService>.I.Say(
            Actor.Knight,
            "Прекрасно. Главное, чтобы после заточки меч резал лучше, чем ваши цены.");

        // Without storage the sword can't be handed over, so the cutscene stops after the
        // introduction.
        if (SingletonMono<Storage>.I == null)
        {
            Singleton<PlayerInputController>.I.SetBlockInput(false);
            return;
        }

        if (Singleton<RegularOrderOfferUI>.I != null)
            await Singleton<RegularOrderOfferUI>.I.ShowStoryOrder(sharpeningOrder);

        // Already holding a dull sword is enough; otherwise the cutscene waits for a free slot.
        // Input is released during that wait so the player can clear space.
        if (!SingletonMono<Storage>.I.Has(dullSword) && !SingletonMono<Storage>.I.CanAdd(dullSword))
        {
            await Singleton<DialogueService>.I.Say(
                Actor.Longbeard,
                "Освободи одно место в хранилище. Рыцарь отказывается складывать меч пополам — говорит, гарантия слетит.");
            Singleton<PlayerInputController>.I.SetBlockInput(false);
            await UniTask.WaitUntil(() => SingletonMono<Storage>.I == null ||
                                          SingletonMono<Storage>.I.Has(dullSword) ||
                                          SingletonMono<Storage>.I.CanAdd(dullSword),
                                    cancellationToken: destroyCancellationToken);

            // If storage disappears during the wait, the cutscene ends; input is already unblocked
            // at that point.
            if (SingletonMono<Storage>.I == null) return;
            Singleton<PlayerInputController>.I.SetBlockInput(true);
            Singleton<CharacterActions>.I.Stop();
        }

        // This flag records whether this cutscene added the sword, so a failed order start removes
        // only a sword it gave.
        bool itemWasGranted = false;
        if (!SingletonMono<Storage>.I.Has(dullSword))
        {
            // The add can still fail if the freed space was used again after the wait.
            itemWasGranted = GiveDullSword();
            if (!itemWasGranted)
            {
                await Singleton<DialogueService>.I.Say(
                    Actor.Longbeard,
                    "Меч класть некуда. Освободи место в хранилище, пока рыцарь не решил, " +
                    "что это современная подставка для оружия.");
                Singleton<PlayerInputController>.I.SetBlockInput(false);
                return;
            }
        }

        // A missing OrderSystem counts as a failed start. In that case the sword granted here is
        // taken back before input is released.
        if (Singleton<OrderSystem>.I == null || !Singleton<OrderSystem>.I.TryStartOrder(sharpeningOrder, OrderType.Story))
        {
            if (itemWasGranted && SingletonMono<Storage>.I != null)
                SingletonMono<Storage>.I.TryRemove(dullSword);

            Singleton<PlayerInputController>.I.SetBlockInput(false);
            return;
        }

        await Singleton<DialogueService>.I.Say(
            Actor.Knight,
            $"Держи мой <color={HighlightColor}>тупой меч</color>. За рукоять. " +
            "Другой конец сейчас просто для красоты.");
        await Singleton<DialogueService>.I.Say(
            Actor.Longbeard,
            $"Меч лежит в хранилище. Подойди к кругу, нажми <color={ActionColor}>{{input:Interact}}</color>, " +
            $"выбери рецепт <color={HighlightColor}>«Острый меч»</color> и начинай заточку.");
        await Singleton<DialogueService>.I.Say(
            Actor.Longbeard,
            "На круге в зелёном кнопку держи, а в красном отпускай. Хоть миг прозеваешь в зелёном — " +
            "меч обидится так же, как от нажатия в красном. Жёлтый пока делает вид, что ничего не заметил.");

        // This reference is compared below to detect that the order was replaced or ended.
        ActiveOrder activeOrder = Singleton<OrderSystem>.I.CurrentOrder;
        Singleton<PlayerInputController>.I.SetBlockInput(false);
        using (TutorialObjectHighlight.Show(grindstone))
        {
            // The wait ends when the grindstone is destroyed, OrderSystem is gone, another order
            // is current, or the order is ready.
            await UniTask.WaitUntil(
                () => grindstone == null || Singleton<OrderSystem>.I == null ||
                      Singleton<OrderSystem>.I.CurrentOrder != activeOrder || activeOrder.IsReady,
                cancellationToken: destroyCancellationToken);
        }

        // Any outcome other than a ready, still-current order ends the cutscene. A debug-completed
        // order is still unlocked as a regular order.
        if (grindstone == null || Singleton<OrderSystem>.I == null ||
            Singleton<OrderSystem>.I.CurrentOrder != activeOrder || !activeOrder.IsReady)
        {
            if (activeOrder != null && activeOrder.WasDebugCompleted)
                Singleton<RegularOrderManager>.I?.Unlock(sharpeningOrder);
            return;
        }

        Singleton<PlayerInputController>.I.SetBlockInput(true);
        Singleton<CharacterActions>.I.Stop();
        await Singleton<DialogueService>.I.Say(
            Actor.Longbeard,
            $"<color={HighlightColor}>Острый меч</color> готов. Отнеси его рыцарю к стойке. И не проверяй остроту " +
            "на стойке — она ещё почти новая.");
        Singleton<PlayerInputController>.I.SetBlockInput(false);
        // The counter stays highlighted until OrderSystem reports completion, and the highlight is
        // disposed afterwards.
        using (TutorialObjectHighlight.Show(Singleton<OrderCounter>.I))
        {
            await Singleton<OrderSystem>.I.WaitForComplete();
        }

        Singleton<PlayerInputController>.I.SetBlockInput(true);
        Singleton<CharacterActions>.I.Stop();
        CraftQuality quality = Singleton<OrderSystem>.I.LastCompletedQuality;
        int reward = Singleton<OrderSystem>.I.LastCompletedMoneyReward;

        // The mistake count is read from the grindstone found at the start of the cutscene.
        await Singleton<DialogueService>.I.Say(
            Actor.Oakling,
            $"Готово. Заточка: <color={CraftQualityUtility.GetColor(quality)}>{CraftQualityUtility.GetDisplayName(quality)}</color>. " +
            $"Ошибок: {grindstone.LastMistakeCount}.");
        await Singleton<DialogueService>.I.Say(
            Actor.Knight,
            $"Теперь меч снова опасен для врагов. И немного для меня. Вот твои {reward} монет.");
        await Singleton<DialogueService>.I.Say(
            Actor.Longbeard,
            "Если отрубишь себе ремень — новый за отдельную плату.");

        // The regular order is unlocked only after the whole closing dialogue. The
        // null-conditional skips this when no manager exists.
        Singleton<RegularOrderManager>.I?.Unlock(sharpeningOrder);
        Singleton<PlayerInputController>.I.SetBlockInput(false);
    }

    /// <summary>
    /// Returns false when storage is missing or TryAdd refuses the sword.
    /// </summary>
    private bool GiveDullSword()
    {
        return SingletonMono<Storage>.I != null && SingletonMono<Storage>.I.TryAdd(dullSword);
    }

    /// <summary>
    /// The Grindstone under the placed instance of the configured building is preferred. The
    /// scene-wide search is used only when the building is unset, BuildingSystem is missing or
    /// nothing is placed. A placed instance without a Grindstone child gives null.
    /// </summary>
    private Grindstone FindGrindstone()
    {
        if (grindstoneBuilding != null && Singleton<BuildingSystem>.I != null)
        {
            GameObject placedBuilding = Singleton<BuildingSystem>.I.GetPlacedBuildingInstance(grindstoneBuilding);
            if (placedBuilding != null)
                return placedBuilding.GetComponentInChildren<Grindstone>();
        }

        return FindFirstObjectByType<Grindstone>();
    }
}
