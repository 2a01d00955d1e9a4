// The place a part of the bone and organ game belongs on: a GameBodyPart scores only on the
// BoneTrigger of its own type.
public enum BoneType
{
    Skull,
    Ribcage,
    Spine,
    Pelvis,
    Heart,
    Lungs,
    Liver,
    Stomach
}
