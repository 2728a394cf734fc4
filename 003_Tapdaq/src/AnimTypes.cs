/// <summary>
/// Names animation kinds numbered by declaration order, from Idle (0) to Equip (8).
/// </summary>
public enum AnimTypes {
    Idle,
    Walk,
    Attack,
    Hit,
    Death,
    Bored,
    Summon,
    IdleHurt,
    Equip
}
