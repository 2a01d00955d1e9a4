/*
 * Loads a NumPy .npy volume from StreamingAssets and shows it on this object's renderer as a 3D
 * texture. Start reads the file and parses the header for the shape and dtype with LoadNpy, which
 * converts the voxels to floats. It first places a colour-gradient test texture on a copy of the
 * material, then replaces it with the volume built by CreateTexture3D. Only three-dimensional
 * arrays of unsigned bytes or little-endian 32-bit floats are accepted. Any other input logs an
 * error and leaves the test texture in place.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class NPYLoader : MonoBehaviour
{
    [SerializeField]
    private Material material;

    public string imagesFolderName = "Braindata";
    string npyFileName = "BraTS20_Training_001_flair.npy";

    private void Start()
    {
        // The file is read straight from disk with File.Exists and ReadAllBytes, not through a web
        // request.
        string npyFilePath = Path.Combine(Application.streamingAssetsPath, imagesFolderName, npyFileName);

        if (!File.Exists(npyFilePath))
        {
            Debug.LogError("NPY file not found at path: " + npyFilePath);
            return;
        }

        Debug.Log("NPY file path: " + npyFilePath);

        // NPY dosyasını oku ve byte dizisine dönüştür
        byte[] bytes = File.ReadAllBytes(npyFilePath);

        // Boyut ve veri bilgilerini al
        int[] shape;
        float[] data;

        // NPY dosyasından boyut ve veri bilgilerini al
        if (!LoadNpy(bytes, out shape, out data))
        {
            Debug.LogError("Failed to load NPY file!");
            return;
        }

        // Test texture oluştur ve material'e ata
        Texture3D testTexture = CreateTestTexture3D(shape[0], shape[1], shape[2]);
        // Instantiating copies the material, so the textures set below do not change the shared
        // material asset.
        Material newMaterial = Instantiate(material); // Material'i kopyala
        newMaterial.SetTexture("_MainTex", testTexture);
        GetComponent<Renderer>().material = newMaterial;

        Debug.Log("Test texture set to material");

        // voxelData dizisindeki elemanları kontrol et
        Debug.Log("voxelData length: " + data.Length);
        Debug.Log("First 10 voxelData values:");
        for (int i = 0; i < 10 && i < data.Length; i++)
        {
            Debug.Log("voxelData[" + i + "]: " + data[i]);
        }

        // Texture3D oluştur
        Texture3D texture = CreateTexture3D(shape, data);

        if (texture == null)
        {
            Debug.LogError("Failed to create Texture3D!");
            return;
        }

        Debug.Log("Texture3D created successfully with size: " + texture.width + "x" + texture.height + "x" + texture.depth);

        // Texture3D'yi material'e ata
        newMaterial.SetTexture("_MainTex", texture);

        Debug.Log("Texture3D set to material");
    }

    bool LoadNpy(byte[] bytes, out int[] shape, out float[] data)
    {
        shape = null;
        data = null;

        try
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // The first 6 bytes are the NPY magic string, followed by one byte each for
                    // the major and minor version.
                    string magic = new string(reader.ReadChars(6));
                    Debug.Log("NPY magic: " + magic);

                    byte majorVersion = reader.ReadByte();
                    byte minorVersion = reader.ReadByte();
                    // The header length is read as a 2-byte little-endian integer, the version 1.0
                    // layout, and the header text follows it directly.
                    ushort headerLength = reader.ReadUInt16();

                    string header = new string(reader.ReadChars(headerLength)).TrimEnd('}');
                    Debug.Log("NPY header: " + header);

                    // The header contains text like "'shape': (4, 3, 2)". IndexOf finds the s of
                    // shape, and the offset of 8 moves past "shape', " to the opening parenthesis.
                    int shapeStartIndex = header.IndexOf("shape") + 8;
                    // The text up to the next ')' is split on commas. Each part is then trimmed of
                    // parentheses and spaces.
                    int shapeEndIndex = header.IndexOf(')', shapeStartIndex);
                    string[] shapeStrings = header.Substring(shapeStartIndex, shapeEndIndex - shapeStartIndex).Split(',');

                    // Exactly three dimensions are read. A shape with fewer entries makes
                    // shapeStrings[i] throw, and the catch below then returns false.
                    shape = new int[3];
                    for (int i = 0; i < 3; i++)
                    {
                        string trimmedValue = shapeStrings[i].Trim(new char[] { '(', ' ', ')' });
                        if (!int.TryParse(trimmedValue, out shape[i]))
                        {
                            Debug.LogError("Cannot parse shape value: " + trimmedValue);
                            shape = new int[] { -1, -1, -1 };
                            return false;
                        }
                    }

                    Debug.Log("NPY shape: (" + shape[0] + ", " + shape[1] + ", " + shape[2] + ")");

                    int dataSize = shape[0] * shape[1] * shape[2];

                    Debug.Log("Calculated data size: " + dataSize);

                    // The number of bytes left after the header is the voxel payload checked
                    // against below.
                    int remainingSize = bytes.Length - (int)stream.Position;

                    Debug.Log("NPY file size: " + bytes.Length);
                    Debug.Log("Header length: " + headerLength);
                    Debug.Log("Remaining size: " + remainingSize);

                    // The header contains text like "'descr': '<f4'". The offset of 9 skips
                    // "descr': '" and lands on the first dtype character, and the next quote ends
                    // it, giving "<f4".
                    int descrStartIndex = header.IndexOf("descr") + 9;
                    int descrEndIndex = header.IndexOf("'", descrStartIndex + 1);
                    string descrString = header.Substring(descrStartIndex, descrEndIndex - descrStartIndex);
                    Debug.Log("NPY dtype: " + descrString);

                    // With "|u1" each voxel is one byte scaled into 0 to 1. For example, 128
                    // becomes 128 / 255, about 0.502.
                    if (descrString == "|u1")
                    {
                        int expectedDataSize = dataSize;

                        Debug.Log("Expected data size: " + expectedDataSize);

                        if (expectedDataSize > remainingSize)
                        {
                            Debug.LogError("Data size exceeds remaining size!");
                            return false;
                        }

                        data = new float[dataSize];
                        for (int i = 0; i < dataSize; i++)
                        {
                            byte voxelValue = reader.ReadByte();
                            data[i] = voxelValue / 255.0f;

                            // Her bir voxel değerini kontrol et
                            if (i < 10)
                            {
                                Debug.Log("voxelValue (byte): " + voxelValue + ", data[" + i + "] (float): " + data[i]);
                            }
                        }
                    }
                    else if (descrString == "<f4")
                    {

                        // With "<f4" each voxel is a 4-byte float read as is, with no scaling.
                        // Shape (4, 3, 2) therefore needs 24 * 4 = 96 bytes.
                        int expectedDataSize = dataSize * 4;

                        if (expectedDataSize > remainingSize)
                        {
                            Debug.LogError("Data size exceeds remaining size!");
                            return false;
                        }

                        data = new float[dataSize];
                        for (int i = 0; i < dataSize; i++)
                        {
                            data[i] = reader.ReadSingle();
                        }
                    }
                    else
                    {
                        Debug.LogError("Unsupported data type: " + descrString);
                        return false;
                    }
                }
            }

            return true;
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error while loading NPY file: " + e.Message);
            return false;
        }
    }


    Texture3D CreateTexture3D(int[] shape, float[] data)
    {
        // Returns null unless there is a 3-entry shape whose product equals the number of voxels.
        if (shape == null || data == null || shape.Length != 3 || data.Length != shape[0] * shape[1] * shape[2])
        {
            return null;
        }

        // Axes are reversed so the last array axis, the fastest-changing one in the file's order,
        // becomes x, which SetPixels fills fastest. Shape (4, 3, 2) gives a texture 2 wide, 3 high
        // and 4 deep.
        Texture3D texture = new Texture3D(shape[2], shape[1], shape[0], TextureFormat.Alpha8, false);
        Color[] colors = new Color[data.Length];

        for (int i = 0; i < data.Length; i++)
        {
            // Her bir float değerini Color türünde alfa kanalına (şeffaflık) atıyoruz
            colors[i] = new Color(0, 0, 0, data[i]);
        }

        texture.SetPixels(colors);
        texture.Apply();

        Debug.Log("Texture3D created and applied with size: " + texture.width + "x" + texture.height + "x" + texture.depth);

        return texture;
    }

    Texture3D CreateTestTexture3D(int width, int height, int depth){
        // Colour encodes position, each channel scaled from 0 to 1 along its axis. With width 3, x
        // = 1 gives red 0.5.
        Texture3D testTexture = new Texture3D(width, height, depth, TextureFormat.RGBA32, true);
        Color[] colors = new Color[width * height * depth];

        int idx = 0;
        for(int z = 0; z < depth; z++) {
            for(int y = 0; y < height; y++) {
                for(int x = 0; x < width; x++) {
                    // idx advances with x fastest, then y, then z, matching the order SetPixels
                    // expects.
                    colors[idx] = new Color(
                        (float)x / (width - 1),
                        (float)y / (height - 1),
                        (float)z / (depth - 1),
                        1f
                    );
                    idx++;
                }
            }
        }

        testTexture.SetPixels(colors);
        testTexture.Apply();
        return testTexture;
    }
}
