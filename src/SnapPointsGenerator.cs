using UnityEngine;

/// <summary>
/// Builds a columns by rows grid of snap points across the top face of the BoxCollider, and
/// rebuilds it when the grid size or the scale changes.
/// </summary>
public class SnapPointsGenerator : MonoBehaviour
{
    [Header("Genel Ayarlar")]
    public GameObject snapPointPrefab;

    public Transform snapPointsParent;
    public Transform gtlfModelParent;

    // Mevcut BoxCollider referansı (amaç: grid'leri collider'ın içine oturtmak)
    private BoxCollider boxCollider;

    // isGenerated: Eğer snap noktaları oluşturulmuş ise, true olarak ayarlanır.
    private bool isGenerated = false;
    [Header("Grid Ayarları")]
    public int columns = 3; // X ekseninde grid sayısı
    public int rows = 2;    // Z ekseninde grid sayısı

    [Header("Inset Ayarları")]
    public float xInset = 0.1f; // X eksenine uygulanacak kenar boşluğu
    public float zInset = 0.1f; // Z eksenine uygulanacak kenar boşluğu

    [Header("Y Ofseti")]
    public float yOffset = 0.02f; // Y ekseninde, collider'ın üst yüzeyinden aşağı doğru uygulanacak ofset

    // Custom scale için referans alınan değer.
    // Başlangıçta snap point prefab’ının lokal ölçeği, sonrasında scaler bildirimiyle değiştirilir.
    private Vector3 referenceScale;
    private Vector3 initialReferenceScale;

    // HandleScaleChange metodunda kullanılan scaler
    private ObjectScaler scaler;

    [Header("Custom Snap Points ")]
    public bool IsCustomStandSnapPoints = false;

    /// <summary>
    /// Written in Start but never read anywhere in the code shown.
    /// </summary>
    private Vector3 snappointinitalScale;



    void Awake()
    {
        boxCollider = GetComponent<BoxCollider>();

        if(boxCollider == null)
        {
            Debug.LogWarning("SnapPointsGenerator: BoxCollider bulunamadı!");

        }
    }



    void Start()
    {
        // Snap point prefab’ının başlangıç ölçeğini referans al.
        initialReferenceScale = snapPointPrefab.transform.localScale;
        referenceScale = initialReferenceScale;
        snappointinitalScale = snapPointPrefab.transform.localScale;


        // Only stands get snap points, so on any other SnapableObject this component turns itself
        // off.
        var snapableObject = GetComponent<SnapableObject>();
        if (snapableObject != null && snapableObject.isStand == false)
        {
            enabled = false;
            return;

        }
        else
        {
            scaler = GetComponent<ObjectScaler>();
            // Requires an ObjectScaler on the same object, or this line throws.
            scaler.onScaleChanged += HandleScaleChange;
        }

        // Custom stands use points authored ahead of time, so they are marked as generated and
        // moved under the model parent so they follow it.
        if(IsCustomStandSnapPoints)
        {
            isGenerated = true;
            snapPointsParent.SetParent(gtlfModelParent.transform);
        }
        
    }

    void HandleScaleChange(float value)
    {
        if (IsCustomStandSnapPoints)
        {
            return;
        }
        // Scale değiştiğinde, referenceScale’i rescale edip 
        // kısa bir süre bekledikten sonra snapointleri yeniden oluştur.
        StartCoroutine(HandleScaleChangeCoroutine(value));
    }

    System.Collections.IEnumerator HandleScaleChangeCoroutine(float value)
    {
       
            // The scale is kept up to date even before generation, so the first grid already uses
            // the current value.
            referenceScale = initialReferenceScale * value;
        

        

        if (!isGenerated)
            yield break;

        // Waits briefly before rebuilding so the grid is not rebuilt on every step of a scale
        // change.
        yield return new WaitForSeconds(.1f);

        GenerateSnapPoints();
    }

    void Update()
    {
        // İlgili tuşlara basılarak grid boyutunu değiştirme
        if (IsCustomStandSnapPoints)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.UpArrow))
            IncreaseRows();
        if (Input.GetKeyDown(KeyCode.DownArrow))
            DecreaseRows();
        if (Input.GetKeyDown(KeyCode.RightArrow))
            IncreaseColumns();
        if (Input.GetKeyDown(KeyCode.LeftArrow))
            DecreaseColumns();
    }

    public void IncreaseRows()
    {
        int maxElemanSayisi = 6;

        // For example, with 2 rows and 3 columns, adding a row gives 3 times 3, which is 9 and
        // over 6, so the change is refused.
        int toplamYeniElemanSayisi = (rows + 1) * columns;

        if (toplamYeniElemanSayisi > maxElemanSayisi)
        {
          
            return; 
        }
        // Rows artırıldıktan sonra grid’i yeniden oluştur
        rows++;
        // Resets the layer of the spawned objects to 0 before the old snap points are destroyed.
        ResetSnappingObjectValues();
        GenerateSnapPoints();
    }

    public void DecreaseRows()
    {
        // Rows azaltılırken en az 1 snap noktası olacak şekilde kısıtlıyoruz
        rows = Mathf.Max(1, rows - 1);
        ResetSnappingObjectValues();
        GenerateSnapPoints();
    }

    public void IncreaseColumns()
    {
        int maxElemanSayisi = 6;

        int toplamYeniElemanSayisi = rows * (columns + 1);

        if (toplamYeniElemanSayisi > maxElemanSayisi)
        {
        
            return; 
        }
        // Columns artırıldıktan sonra grid’i yeniden oluştur
        columns++;
        ResetSnappingObjectValues();
        GenerateSnapPoints();
    }

    public void DecreaseColumns()
    {
        // Columns azaltılırken de en az 1 snap noktası olacak şekilde kısıtlıyoruz
        columns = Mathf.Max(1, columns - 1);
        ResetSnappingObjectValues();
        GenerateSnapPoints();
    }

    void ResetSnappingObjectValues()
    {
        foreach (var spawnedObject in CustomSceneObjectSpawner.instance.spawnedObjects)
        {
            spawnedObject.gameObject.layer = 0;
        }
    }

    // Snap noktalarını oluşturan fonksiyon. Snap noktalarına güncel referenceScale uygulanır.
    public void GenerateSnapPoints()
    {
        // Mevcut snap noktalarını temizle
        isGenerated = true;
        // Goes backwards so removing children does not shift the indices still to be visited.
        // Destroy is deferred, so the old children remain until the end of the frame.
        for (int i = snapPointsParent.childCount - 1; i >= 0; i--)
            Destroy(snapPointsParent.GetChild(i).gameObject);

        // Collider’ın lokal sınırlarını al
        Bounds localBounds = GetColliderLocalBounds();

        // X ve Z ekseninin effective sınırlarını hesapla (inset ayarları uygulanıyor)
        float xMin = localBounds.min.x + xInset;
        // If an inset is larger than half the size, the minimum and maximum swap places and the
        // grid comes out mirrored.
        float xMax = localBounds.max.x - xInset;
        float zMin = localBounds.min.z + zInset;
        float zMax = localBounds.max.z - zInset;

        // Y ekseni: Collider’ın üst yüzeyinde biraz offset ile yerleştiriliyor
        float yPos = localBounds.max.y - yOffset;

        int numColumns = Mathf.Max(1, columns);
        int numRows = Mathf.Max(1, rows);

        // Points sit on the edges of the inset area. For example, a width from -0.4 to 0.4 with 3
        // columns gives a step of 0.4, so points land at -0.4, 0 and 0.4.
        float xStep = (numColumns > 1) ? (xMax - xMin) / (numColumns - 1) : 0f;
        float zStep = (numRows > 1) ? (zMax - zMin) / (numRows - 1) : 0f;

        // Grid: Üst üste gelecek şekilde; hem sıralar (rows) hem sütunlar (columns) burada kullanılıyor.
        for (int row = 0; row < numRows; row++)
        {
            // A single row or column is centred instead of placed on the minimum edge.
            float zPos = (numRows == 1) ? (zMin + zMax) * 0.5f : zMin + row * zStep;
            for (int col = 0; col < numColumns; col++)
            {
                float xPos = (numColumns == 1) ? (xMin + xMax) * 0.5f : xMin + col * xStep;
                Vector3 localPoint = new Vector3(xPos, yPos, zPos);
                Vector3 worldPoint = transform.TransformPoint(localPoint);

                // Position is worked out in the collider's local space and converted to world
                // space, so it follows this object's scale and rotation.
                GameObject snapPoint = Instantiate(snapPointPrefab, worldPoint, Quaternion.identity, snapPointsParent);
                snapPoint.transform.localRotation = Quaternion.identity; // Not: Yaygın olarak hiç rotasyon ayarına gerek olmaz.
                // Local scale under snapPointsParent, so any scale on that parent also applies to
                // it.
                snapPoint.transform.localScale = referenceScale;
            }
        }
    }

    // Collider'ın lokal sınırlarını alan yardımcı fonksiyon
    Bounds GetColliderLocalBounds()
    {
        if (boxCollider != null)
        {
            Vector3 min = boxCollider.center - boxCollider.size * 0.5f;
            Vector3 max = boxCollider.center + boxCollider.size * 0.5f;
            return new Bounds((min + max) * 0.5f, max - min);
        }
        // Without a collider every point collapses onto the local origin, apart from the yOffset.
        return new Bounds(Vector3.zero, Vector3.zero);
    }
}
