/// <summary>
/// Identifiers for each sound the game names, with values grouped by hundreds: 100s character, 200s
/// pickaxe, 300s inventory, 400s forge, 500s building, 600s doors and rooster, 700s UI, 800
/// dialogue, 900s music, 1000s shop, 1100s horse and 1200s ambience. Every value is set by hand, so
/// inserting a member never shifts the others, and a new sound needs an unused number in its group.
/// The forge group skips 411. AmbienceForge and AmbienceMine sit under the horse heading but use
/// their own 1200 range.
/// </summary>
public enum SoundID
{
    // ——— Персонаж ———
    Footstep        = 100,
    Jump            = 101,
    Land            = 102,
    LadderClimb     = 103,

    // ——— Инструмент ———
    PickaxeSwing    = 200,
    PickaxeHitDirt  = 201,
    PickaxeHitStone = 202,
    PickaxeHitOre   = 203,
    BlockBreak      = 204,
    Invulnerable    = 205,
    PickaxeDirectHit       = 206,
    PickaxeSideHit         = 207,
    PickaxeInvulnerableHit = 208,

    // ——— Инвентарь ———
    ItemPickup      = 300,
    InventoryFull   = 301,

    // ——— Кузница ———
    HammerHit       = 400,
    OvenPump        = 401,
    Furnace         = 402,
    Quench          = 403,
    CraftComplete   = 404,
    ForgeMiss       = 405,
    AnvilSuccess    = 406,
    AnvilFail       = 407,
    AnvilWin        = 408,
    WorkbenchZoneEnter = 409,
    WorkbenchZoneExit  = 410,
    WorkbenchWin       = 412,
    WorkbenchTensionLoop = 413,
    CallToReception    = 414,
    GrindstoneNormal   = 415,
    GrindstoneWin      = 416,
    GrindstoneTouch    = 417,
    GrindstoneMiss     = 418,

    // ——— Стройка ———
    BuildingPlace    = 500,
    BuildingRemove   = 501,
    BuildingComplete = 502,

    // —— Двери / Петух ——
    DoorOpen = 600,
    DoorClose = 601,
    Rooster = 602,
    SecretRoomReveal = 603,

    // ——— UI ———
    UISelect        = 700,
    UIConfirm       = 701,
    UIBack          = 702,
    UIShow          = 703,
    UINotification  = 704,
    Quest           = 705,
    Click           = 706,
    PencilScribble  = 707,
    Swipe           = 708,
    Error           = 709,

    // ——— Диалог ———
    DialogueType    = 800,

    // ——— Музыка ———
    MusicForge = 900,
    MusicMine = 901,
    MusicMainMenu = 902,

    // —— Магазин ——
    Buy = 1000,   // Покупка
    Sell= 1001,   // Продажа

    // ——— Лошадь ———
    HorseFootstep = 1100,
    HorseSnorting = 1101,
    HorseNeighing = 1102,
    AmbienceForge = 1200,
    AmbienceMine  = 1201,
}
