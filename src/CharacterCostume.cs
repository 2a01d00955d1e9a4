/*
 * Builds a costume editor over nine slots (body, cloth, hair, coat, mask, head, beard, croc,
 * glasses), each backed by a parent object whose children are the interchangeable variants. Awake
 * caches each parent's children into an array. The Next methods advance a per-slot index with
 * wraparound and pass it to a Change method, which shows exactly that child and hides the rest.
 * When a slot has a cover animator, the swap waits in DolapAnimRoutine until the cover's
 * half-second wait ends; otherwise it happens at once. After each swap the optional
 * ColorController is told to refresh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterCostume : MonoBehaviour
{
    /// <summary>
    /// These are not serialized, so they start null; ChangeGender fills them with the first child
    /// of each slot when called with true.
    /// </summary>
    [Header("DefaultMaterials")]
    GameObject defaultBodys;
    GameObject defaultCloth;
    GameObject defaultCoat;
    GameObject defaultHead;
    GameObject defaultHair;
    GameObject defaultBeard;
    GameObject defaultCroc;
    GameObject defaultGlas;
    GameObject defaultMask;

    /// <summary>
    /// Each parent must be assigned and have at least one child, because Awake reads its children
    /// and the Next methods take a modulo by the child count.
    /// </summary>
    [Header("Parent Holders")]
    [SerializeField]
    GameObject bodyParent;
    [SerializeField]
    GameObject clothParent;
    [SerializeField]
    GameObject hairParent;
    [SerializeField]
    GameObject coatParent;
    [SerializeField]
    GameObject maskParent;
    [SerializeField]
    GameObject headParent;
    [SerializeField]
    GameObject beardParent;
    [SerializeField]
    GameObject crocParent;
    [SerializeField]
    GameObject glassesParent;

    /// <summary>
    /// Optional; when it is left empty, NotifyColorController does nothing and costume swaps still
    /// work.
    /// </summary>
    [Header("Color Controller Integration")]
    [SerializeField]
    private ColorController colorController;

    // Child GameObject dizileri
    private GameObject[] Bodys;
    private GameObject[] Cloths;
    private GameObject[] Coats;
    private GameObject[] Heads;
    private GameObject[] Hairs;
    private GameObject[] Beards;
    private GameObject[] Crocs;
    private GameObject[] Glasses;
    private GameObject[] Masks;

    // Mevcut seçili indexleri tutmak için değişkenler
    private int currentBodyIndex = 0;
    /// <summary>
    /// The indices start at 0 even though Awake activates no child, so the first Next call on a
    /// slot selects child 1; DefaultButton resets them to 0.
    /// </summary>
    private int currentClothIndex = 0;
    private int currentHairIndex = 0;
    private int currentCoatIndex = 0;
    private int currentMaskIndex = 0;
    private int currentHeadIndex = 0;
    private int currentBeardIndex = 0;
    private int currentCrocIndex = 0;
    private int currentGlassesIndex = 0;

    /// <summary>
    /// Optional per-slot cover animators: when one is assigned, that slot's Change method plays it
    /// and swaps the child only after the wait, and when it is null the swap is immediate.
    /// </summary>
    [Header("KapakAnimators")]
    [SerializeField]
    Animator BodyKapakAnimator;
    [SerializeField]
    Animator ClothKapakAnimator;
    [SerializeField]
    Animator HairKapakAnimator;
    [SerializeField]
    Animator CoatKapakAnimator;
    [SerializeField]
    Animator MaskKapakAnimator;
    [SerializeField]
    Animator HeadKapakAnimator;
    [SerializeField]
    Animator BeardKapakAnimator;
    [SerializeField]
    Animator CrocKapakAnimator;
    [SerializeField]
    Animator GlassesKapakAnimator;

    /// <summary>
    /// Awake runs before any button handler, so the arrays exist before the Next and Change methods
    /// index into them; hierarchy order becomes index order.
    /// </summary>
    private void Awake()
    {
        // Her parent altındaki child'ların referanslarını array'lere atıyoruz
        Bodys = GetChildrenAsArray(bodyParent);
        Cloths = GetChildrenAsArray(clothParent);
        Hairs = GetChildrenAsArray(hairParent);
        Coats = GetChildrenAsArray(coatParent);
        Masks = GetChildrenAsArray(maskParent);
        Heads = GetChildrenAsArray(headParent);
        Beards = GetChildrenAsArray(beardParent);
        Crocs = GetChildrenAsArray(crocParent);
        Glasses = GetChildrenAsArray(glassesParent);
    }

    // Parent objesinin altındaki tüm child'ları bir array'e dönüştürür
    private GameObject[] GetChildrenAsArray(GameObject parent)
    {
        // Reads the children in hierarchy order, so index 0 is the topmost child; a parent with no
        // children gives an empty array.
        int childCount = parent.transform.childCount;
        GameObject[] childrenArray = new GameObject[childCount];
        for (int i = 0; i < childCount; i++)
        {

            childrenArray[i] = parent.transform.GetChild(i).gameObject;
        }
        return childrenArray;
    }

    /// <summary>
    /// With true, the first child of every slot is stored as its default, which needs every array
    /// to be non-empty; with either value the ColorController is then notified.
    /// </summary>
    public void ChangeGender(bool isMale)
    {
        if (isMale)
        {
            defaultBodys = Bodys[0];
            defaultCloth = Cloths[0];
            defaultHair = Hairs[0];
            defaultCoat = Coats[0];
            defaultMask = Masks[0];
            defaultHead = Heads[0];
            defaultBeard = Beards[0];
            defaultCroc = Crocs[0];
            defaultGlas = Glasses[0];
        }
        

        NotifyColorController();
    }
    /// <summary>
    /// Every swap and gender change reports through this one method, and the null guard skips a
    /// missing controller.
    /// </summary>
    private void NotifyColorController()
    {
        if (colorController != null)
        {
            colorController.OnCostumeChanged();
        }
    }

    public void NextBody()
    {
        // Wraps with modulo: with three bodies, index 2 becomes (2 + 1) % 3 = 0, back to the first
        // child. The index is stored before the swap, so it already names the new child while a
        // cover animation is still playing.
        currentBodyIndex = (currentBodyIndex + 1) % Bodys.Length;
        ChangeBody(currentBodyIndex);
    }

    public void NextCloth()
    {
        // Same wraparound as NextBody; an empty Cloths array would make the modulo divide by zero,
        // so clothParent needs at least one child.
        currentClothIndex = (currentClothIndex + 1) % Cloths.Length;
        ChangeCloth(currentClothIndex);
    }

    public void NextHair()
    {
        currentHairIndex = (currentHairIndex + 1) % Hairs.Length;
        ChangeHair(currentHairIndex);
    }

    public void NextCoat()
    {
        currentCoatIndex = (currentCoatIndex + 1) % Coats.Length;
        ChangeCoat(currentCoatIndex);
    }

    public void NextMask()
    {
        currentMaskIndex = (currentMaskIndex + 1) % Masks.Length;
        ChangeMask(currentMaskIndex);
    }

    public void NextHead()
    {
        currentHeadIndex = (currentHeadIndex + 1) % Heads.Length;
        ChangeHead(currentHeadIndex);
    }

    public void NextBeard()
    {
        currentBeardIndex = (currentBeardIndex + 1) % Beards.Length;
        ChangeBeard(currentBeardIndex);
    }

    public void NextCroc()
    {
        currentCrocIndex = (currentCrocIndex + 1) % Crocs.Length;
        ChangeCroc(currentCrocIndex);
    }

    public void NextGlasses()
    {
        currentGlassesIndex = (currentGlassesIndex + 1) % Glasses.Length;
        ChangeGlasses(currentGlassesIndex);
    }

    // Burada, seçilen child dışındaki tüm child objelerini kapatıyoruz.
    private void ChangeBody(int index)
    {
        // The animator null check picks a deferred swap through the coroutine or an immediate one;
        // both branches run the same activation loop and then notify.
        if (BodyKapakAnimator != null)
        {
            // The lambda captures index, so if NextBody is pressed again during the wait, each
            // started coroutine still applies the index it was given.
            StartCoroutine(DolapAnimRoutine(BodyKapakAnimator, () =>
            {
                // Kapak animasyonu tamamlandıktan sonra parçaları değiştir
                for (int i = 0; i < Bodys.Length; i++)
                {
                    // Exactly one child ends up active: with index 1 and three bodies, children 0
                    // and 2 are hidden and child 1 is shown. An index outside the array leaves
                    // every child hidden.
                    bool shouldActivate = (i == index);
                    Bodys[i].SetActive(shouldActivate);
                    
                }
                // Tüm parçalar değiştirildikten sonra ColorController'ı bilgilendir
                NotifyColorController();
            })); 
        }
        else
        {
            // Kapak animasyonu yoksa direkt value'ları ata
            for (int i = 0; i < Bodys.Length; i++)
            {
                // The immediate branch runs the same loop in the current frame; the notification
                // follows it so the ColorController sees the new child already active.
                bool shouldActivate = (i == index);
                Bodys[i].SetActive(shouldActivate);
                
            }
            // ColorController'ı bilgilendir
            NotifyColorController();
        }
    }
    /// <summary>
    /// Same deferred-or-immediate swap as ChangeBody, applied to Cloths with ClothKapakAnimator.
    /// </summary>
    private void ChangeCloth(int index)
    {
        if (ClothKapakAnimator != null)
        {
            StartCoroutine(DolapAnimRoutine(ClothKapakAnimator, () =>
            {
                // Kapak animasyonu tamamlandıktan sonra parçaları değiştir
                for (int i = 0; i < Cloths.Length; i++)
                {
                    bool shouldActivate = (i == index);
                    Cloths[i].SetActive(shouldActivate);
                }
                // Tüm parçalar değiştirildikten sonra ColorController'ı bilgilendir
                NotifyColorController();
            }));
        }
        else
        {
            // Kapak animasyonu yoksa direkt value'ları ata
            for (int i = 0; i < Cloths.Length; i++)
            {
                bool shouldActivate = (i == index);
                Cloths[i].SetActive(shouldActivate);
            }
            // ColorController'ı bilgilendir
            NotifyColorController();
        }
    }
    /// <summary>
    /// Hair version of the ChangeBody pattern, driven by HairKapakAnimator.
    /// </summary>
    private void ChangeHair(int index)
    {
        if (HairKapakAnimator != null)
        {
            StartCoroutine(DolapAnimRoutine(HairKapakAnimator, () =>
            {
                // Kapak animasyonu tamamlandıktan sonra parçaları değiştir
                for (int i = 0; i < Hairs.Length; i++)
                {
                    bool shouldActivate = (i == index);
                    Hairs[i].SetActive(shouldActivate);
                }
                // Tüm parçalar değiştirildikten sonra ColorController'ı bilgilendir
                NotifyColorController();
            }));
        }
        else
        {
            // Kapak animasyonu yoksa direkt value'ları ata
            for (int i = 0; i < Hairs.Length; i++)
            {
                bool shouldActivate = (i == index);
                Hairs[i].SetActive(shouldActivate);
            }
            // ColorController'ı bilgilendir
            NotifyColorController();
        }
    }
    /// <summary>
    /// Coat version of the ChangeBody pattern, driven by CoatKapakAnimator.
    /// </summary>
    private void ChangeCoat(int index)
    {
        if (CoatKapakAnimator != null)
        {
            StartCoroutine(DolapAnimRoutine(CoatKapakAnimator, () =>
            {
                // Kapak animasyonu tamamlandıktan sonra parçaları değiştir
                for (int i = 0; i < Coats.Length; i++)
                {
                    bool shouldActivate = (i == index);
                    Coats[i].SetActive(shouldActivate);
                }
                // Tüm parçalar değiştirildikten sonra ColorController'ı bilgilendir
                NotifyColorController();
            }));
        }
        else
        {
            // Kapak animasyonu yoksa direkt value'ları ata
            for (int i = 0; i < Coats.Length; i++)
            {
                bool shouldActivate = (i == index);
                Coats[i].SetActive(shouldActivate);
            }
            // ColorController'ı bilgilendir
            NotifyColorController();
        }
    }

    /// <summary>
    /// Mask version of the ChangeBody pattern, driven by MaskKapakAnimator.
    /// </summary>
    private void ChangeMask(int index)
    {
        if (MaskKapakAnimator != null)
        {
            StartCoroutine(DolapAnimRoutine(MaskKapakAnimator, () =>
            {
                // Kapak animasyonu tamamlandıktan sonra parçaları değiştir
                for (int i = 0; i < Masks.Length; i++)
                {
                    bool shouldActivate = (i == index);
                    Masks[i].SetActive(shouldActivate);
                }
                // Tüm parçalar değiştirildikten sonra ColorController'ı bilgilendir
                NotifyColorController();
            }));
        }
        else
        {
            // Kapak animasyonu yoksa direkt value'ları ata
            for (int i = 0; i < Masks.Length; i++)
            {
                bool shouldActivate = (i == index);
                Masks[i].SetActive(shouldActivate);
            }
            // ColorController'ı bilgilendir
            NotifyColorController();
        }
    }
    /// <summary>
    /// Head version of the ChangeBody pattern, driven by HeadKapakAnimator.
    /// </summary>
    private void ChangeHead(int index)
    {
        if (HeadKapakAnimator != null)
        {
            StartCoroutine(DolapAnimRoutine(HeadKapakAnimator, () =>
            {
                // Kapak animasyonu tamamlandıktan sonra parçaları değiştir
                for (int i = 0; i < Heads.Length; i++)
                {
                    bool shouldActivate = (i == index);
                    Heads[i].SetActive(shouldActivate);
                }
                // Tüm parçalar değiştirildikten sonra ColorController'ı bilgilendir
                NotifyColorController();
            }));
        }
        else
        {
            // Kapak animasyonu yoksa direkt value'ları ata
            for (int i = 0; i < Heads.Length; i++)
            {
                bool shouldActivate = (i == index);
                Heads[i].SetActive(shouldActivate);
            }
            // ColorController'ı bilgilendir
            NotifyColorController();
        }
    }

    /// <summary>
    /// Beard version of the ChangeBody pattern, driven by BeardKapakAnimator.
    /// </summary>
    private void ChangeBeard(int index)
    {
        if (BeardKapakAnimator != null)
        {
            StartCoroutine(DolapAnimRoutine(BeardKapakAnimator, () =>
            {
                // Kapak animasyonu tamamlandıktan sonra parçaları değiştir
                for (int i = 0; i < Beards.Length; i++)
                {
                    bool shouldActivate = (i == index);
                    Beards[i].SetActive(shouldActivate);
                }
                // Tüm parçalar değiştirildikten sonra ColorController'ı bilgilendir
                NotifyColorController();
            }));
        }
        else
        {
            // Kapak animasyonu yoksa direkt value'ları ata
            for (int i = 0; i < Beards.Length; i++)
            {
                bool shouldActivate = (i == index);
                Beards[i].SetActive(shouldActivate);
            }
            // ColorController'ı bilgilendir
            NotifyColorController();
        }
    }
    /// <summary>
    /// Croc version of the ChangeBody pattern, driven by CrocKapakAnimator.
    /// </summary>
    private void ChangeCroc(int index)
    {
        if (CrocKapakAnimator != null)
        {
            StartCoroutine(DolapAnimRoutine(CrocKapakAnimator, () =>
            {
                // Kapak animasyonu tamamlandıktan sonra parçaları değiştir
                for (int i = 0; i < Crocs.Length; i++)
                {
                    bool shouldActivate = (i == index);
                    Crocs[i].SetActive(shouldActivate);
                }
                // Tüm parçalar değiştirildikten sonra ColorController'ı bilgilendir
                NotifyColorController();
            }));
        }
        else
        {
            // Kapak animasyonu yoksa direkt value'ları ata
            for (int i = 0; i < Crocs.Length; i++)
            {
                bool shouldActivate = (i == index);
                Crocs[i].SetActive(shouldActivate);
            }
            // ColorController'ı bilgilendir
            NotifyColorController();
        }
    }

    /// <summary>
    /// Glasses version of the ChangeBody pattern, driven by GlassesKapakAnimator.
    /// </summary>
    private void ChangeGlasses(int index)
    {
        if (GlassesKapakAnimator != null)
        {
            StartCoroutine(DolapAnimRoutine(GlassesKapakAnimator, () =>
            {
                // Kapak animasyonu tamamlandıktan sonra parçaları değiştir
                for (int i = 0; i < Glasses.Length; i++)
                {
                    bool shouldActivate = (i == index);
                    Glasses[i].SetActive(shouldActivate);
                }
                // Tüm parçalar değiştirildikten sonra ColorController'ı bilgilendir
                NotifyColorController();
            }));
        }
        else
        {
            // Kapak animasyonu yoksa direkt value'ları ata
            for (int i = 0; i < Glasses.Length; i++)
            {
                bool shouldActivate = (i == index);
                Glasses[i].SetActive(shouldActivate);
            }
            // ColorController'ı bilgilendir
            NotifyColorController();
        }
    }


    // Default header

    public void DefaultButton()
    {
        // Each Change call gets 0 as its argument and never reads the index field, so resetting
        // the index after the call works the same as before it. Slots with animators each start
        // their own coroutine, so several covers animate together and their swaps land after the
        // wait. Slots without animators switch at once, and the ColorController is notified once
        // per slot.
        ChangeBody(0);
        currentBodyIndex = 0;
        ChangeCloth(0);
        currentClothIndex = 0;
        ChangeHair(0);
        currentHairIndex = 0;
        ChangeCoat(0);
        currentCoatIndex = 0;
        ChangeMask(0);
        currentMaskIndex = 0;
        ChangeHead(0);
        currentHeadIndex = 0;
        ChangeBeard(0);
        currentBeardIndex = 0;
        ChangeCroc(0);
        currentCrocIndex = 0;
        ChangeGlasses(0);
        currentGlassesIndex = 0;
    }

    /// <summary>
    /// Sets the animator's "Open" bool true, waits half a second of scaled game time, sets it back
    /// to false, and only then runs onComplete, where the Change methods do their swap.
    /// </summary>
    private IEnumerator DolapAnimRoutine(Animator targetKapak, System.Action onComplete = null)
    {
        if (targetKapak != null)
        {
            targetKapak.SetBool("Open", true);
            yield return new WaitForSeconds(0.5f);
            targetKapak.SetBool("Open", false);         
        }
        else
        {
            // Without an animator it still yields one frame first, so onComplete never runs inside
            // the StartCoroutine call itself.
            yield return null;
        }
        onComplete?.Invoke();
    }

    /// <summary>
    /// Returns a new array on each call in a fixed order (body, cloth, hair, coat, mask, head,
    /// beard, croc, glasses), the same order Awake uses; callers that index into it rely on that
    /// order.
    /// </summary>
    public GameObject[] GetParentObjects()
    {
        return new GameObject[] {
            bodyParent,
            clothParent,
            hairParent,
            coatParent,
            maskParent,
            headParent,
            beardParent,
            crocParent,
            glassesParent
        };
    }
}
