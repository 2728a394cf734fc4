/// <summary>
/// Enumerates animation tag kinds, and each kind except Unknown carries a Creates attribute that
/// pairs it with its own FAnimTag class. Values after Work count up implicitly, so a member's
/// number depends on its position, and inserting one renumbers every later kind.
/// </summary>
public enum AnimTagTypes {
    /// <summary>
    /// Unknown is pinned to -1, outside the 0-based run, and has no Creates attribute, so it is
    /// paired with no class.
    /// </summary>
    Unknown = -1,
    /// <summary>
    /// Work is pinned to 0 and each later member adds one, e.g. Sound is 4 and EndAction is 25.
    /// </summary>
    [Creates(typeof(FAnimTagWork))] 
    Work = 0,
    [Creates(typeof(FAnimTagAttack))] 
    Attack,
    [Creates(typeof(FAnimTagFakeAttack))] 
    FakeAttack,
    [Creates(typeof(FAnimTagHeal))] 
    Heal,
    [Creates(typeof(FAnimTagSound))] 
    Sound,
    [Creates(typeof(FAnimTagSpawn))] 
    Spawn,
    [Creates(typeof(FAnimTagData))] 
    Data,
    [Creates(typeof(FAnimTagCallMethod))] 
    CallMethod,
    [Creates(typeof(FAnimTagImpactEffect))] 
    ImpactEffect,
    [Creates(typeof(FAnimTagPowerChargeEffect))] 
    PowerChargeEffect,
    [Creates(typeof(FAnimTagPowerStartEffect))] 
    PowerStartEffect,
    [Creates(typeof(FAnimTagPowerEndEffect))] 
    PowerEndEffect,
    [Creates(typeof(FAnimTagReact))] 
    React,
    [Creates(typeof(FAnimTagFootstep))] 
    Footstep,
    [Creates(typeof(FAnimTagDetachSkinnedAttachment))] 
    DetachSkinnedAttachment,
    [Creates(typeof(FAnimTagDetachSkinnedAttachmentsByTag))] 
    DetachSkinnedAttachmentsByTag,
    [Creates(typeof(FAnimTagDetachSkinnedAttachments))] 
    DetachSkinnedAttachments,
    [Creates(typeof(FAnimTagTargetAnimation))] 
    TargetAnimation,
    [Creates(typeof(FAnimTagLaunchProjectile))] 
    LaunchProjectile,
    [Creates(typeof(FAnimTagSequence))] 
    Sequence,
    [Creates(typeof(FAnimTagBlock))] 
    Block,
    [Creates(typeof(FAnimTagEquip))] 
    Equip,
    [Creates(typeof(FAnimTagDropGear))] 
    DropGear,
    [Creates(typeof(FAnimTagEnableCollider))] 
    EnableCollider,
    [Creates(typeof(FAnimTagDisableCollider))] 
    DisableCollider,
    [Creates(typeof(FAnimTagEndAction))] 
    EndAction,
    /// <summary>
    /// The combo window pair comes last, so BeginComboWindow is 26 and EndComboWindow is 27.
    /// </summary>
    [Creates(typeof(FAnimTagBeginComboWindow))]
    BeginComboWindow,
    [Creates(typeof(FAnimTagEndComboWindow))]
    EndComboWindow
}
