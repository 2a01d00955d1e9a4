// Stand-in for the UnityVolumeRendering asset: the NIfTI importer reads the file's header and
// voxels (plain or gzipped), the DICOM importer stays plain (one series of the given files, no
// pixels read); volume objects keep their render settings, as nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace UnityVolumeRendering
{
    public enum RenderMode { DirectVolumeRendering, MaximumIntensityProjectipon, IsosurfaceRendering }

    public enum ImageFileFormat { NIFTI }

    public enum ImageSequenceFormat { DICOM }

    public enum ProgressStatus { Succeeded, Failed }

    public interface IProgressView
    {
        void StartProgress(string title, string description);
        void FinishProgress(ProgressStatus status = ProgressStatus.Succeeded);
        void UpdateProgress(float totalProgress, float currentStageProgress, string description);
    }

    public class ProgressHandler : IDisposable
    {
        readonly IProgressView view;
        float done;
        float stage;

        public ProgressHandler(IProgressView view)
        {
            this.view = view;
        }

        public void StartStage(float weight, string description = "")
        {
            if (done == 0f && stage == 0f)
                view.StartProgress(description, description);
            stage = weight;
            view.UpdateProgress(done, 0f, description);
        }

        public void EndStage()
        {
            done = Mathf.Min(1f, done + stage);
            view.UpdateProgress(done, 1f, "");
        }

        public void Dispose()
        {
            view.FinishProgress();
        }
    }

    public class VolumeDataset : ScriptableObject
    {
        public float[] data;
        public int dimX, dimY, dimZ;
        public string datasetName;
        Texture3D dataTexture;

        // Voxels normalised to 0..1 in one channel, X fastest.
        public Texture3D GetDataTexture()
        {
            if (dataTexture == null)
            {
                float min = data.Length > 0 ? data.Min() : 0f;
                float range = data.Length > 0 ? Mathf.Max(data.Max() - min, 1e-6f) : 1f;
                dataTexture = new Texture3D(dimX, dimY, dimZ, TextureFormat.RFloat, false);
                dataTexture.SetPixelData(data.Select(v => (v - min) / range).ToArray(), 0);
                dataTexture.Apply();
            }
            return dataTexture;
        }

        // Halves every axis, each new voxel the mean of its 2x2x2 block.
        public void DownScaleData()
        {
            int nx = dimX / 2, ny = dimY / 2, nz = dimZ / 2;
            var half = new float[nx * ny * nz];
            for (int z = 0; z < nz; z++)
                for (int y = 0; y < ny; y++)
                    for (int x = 0; x < nx; x++)
                    {
                        float sum = 0f;
                        for (int i = 0; i < 8; i++)
                            sum += data[(z * 2 + (i >> 2)) * dimX * dimY + (y * 2 + ((i >> 1) & 1)) * dimX + x * 2 + (i & 1)];
                        half[(z * ny + y) * nx + x] = sum / 8f;
                    }
            data = half;
            dimX = nx;
            dimY = ny;
            dimZ = nz;
            dataTexture = null;
        }
    }

    public class TransferFunction : ScriptableObject
    {
        Texture2D texture;

        public Texture2D GetTexture()
        {
            // The texture is created blank and never filled; in the asset it is generated from the
            // function's colour and alpha control points.
            return texture ?? (texture = new Texture2D(512, 2, TextureFormat.RGBAFloat, false));
        }
    }

    public class SlicingPlane : MonoBehaviour
    {
    }

    public class CrossSectionPlane : MonoBehaviour
    {
        /// <summary>
        /// The target is ignored here, while the asset's plane keeps it in order to cut that
        /// volume.
        /// </summary>
        public void SetTargetObject(VolumeRenderedObject target)
        {
        }
    }

    public class VolumeRenderedObject : MonoBehaviour
    {
        public TransferFunction transferFunction;
        public VolumeDataset dataset;
        public MeshRenderer meshRenderer;
        public GameObject volumeContainerObject;
        RenderMode renderMode;
        Vector2 visibilityWindow = new Vector2(0f, 1f);
        bool lighting;
        bool cubicInterpolation;

        public RenderMode GetRenderMode() { return renderMode; }
        public Vector2 GetVisibilityWindow() { return visibilityWindow; }
        public bool GetLightingEnabled() { return lighting; }
        public bool GetCubicInterpolationEnabled() { return cubicInterpolation; }

        public void SetRenderMode(RenderMode mode)
        {
            // Only stored here; the asset also switches the material's shader keywords to suit the
            // mode.
            renderMode = mode;
        }

        public void SetVisibilityWindow(Vector2 window)
        {
            visibilityWindow = window;
            meshRenderer.sharedMaterial.SetFloat("_MinVal", window.x);
            meshRenderer.sharedMaterial.SetFloat("_MaxVal", window.y);
        }

        public void SetTransferFunction(TransferFunction tf)
        {
            transferFunction = tf;
            meshRenderer.sharedMaterial.SetTexture("_TFTex", tf.GetTexture());
        }

        public Task SetLightingEnabledAsync(bool enable)
        {
            lighting = enable;
            return Task.CompletedTask;
        }

        public void SetCubicInterpolationEnabled(bool enable)
        {
            cubicInterpolation = enable;
        }

        public void SetSamplingRateMultiplier(float value)
        {
            meshRenderer.sharedMaterial.SetFloat("_SamplingRateMultiplier", value);
        }

        public SlicingPlane CreateSlicingPlane()
        {
            var go = new GameObject("SlicingPlane");
            go.transform.SetParent(volumeContainerObject.transform, false);
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Find("VolumeRendering/SliceRenderingShader"));
            renderer.sharedMaterial.SetTexture("_DataTex", dataset.GetDataTexture());
            return go.AddComponent<SlicingPlane>();
        }
    }

    public static class VolumeObjectFactory
    {
        // The object named after its dataset, its first child the container with the volume's renderer.
        public static Task<VolumeRenderedObject> CreateObjectAsync(VolumeDataset dataset)
        {
            var outer = new GameObject("VolumeRenderedObject_" + dataset.datasetName);
            VolumeRenderedObject obj = outer.AddComponent<VolumeRenderedObject>();
            var container = new GameObject("VolumeContainer");
            container.transform.SetParent(outer.transform, false);
            obj.meshRenderer = container.AddComponent<MeshRenderer>();
            obj.meshRenderer.sharedMaterial = new Material(Shader.Find("VolumeRendering/DirectVolumeRenderingShader"));
            obj.meshRenderer.sharedMaterial.SetTexture("_DataTex", dataset.GetDataTexture());
            obj.volumeContainerObject = container;
            obj.dataset = dataset;
            obj.SetTransferFunction(ScriptableObject.CreateInstance<TransferFunction>());
            return Task.FromResult(obj);
        }
    }

    public interface IImageFileImporter
    {
        Task<VolumeDataset> ImportAsync(string filePath);
    }

    public interface IImageSequenceSeries
    {
    }

    public class ImageSequenceImportSettings
    {
        public ProgressHandler progressHandler;
    }

    public interface IImageSequenceImporter
    {
        Task<IEnumerable<IImageSequenceSeries>> LoadSeriesAsync(IEnumerable<string> files, ImageSequenceImportSettings settings);
        Task<VolumeDataset> ImportSeriesAsync(IImageSequenceSeries series, ImageSequenceImportSettings settings);
    }

    public static class ImporterFactory
    {
        public static IImageFileImporter CreateImageFileImporter(ImageFileFormat format)
        {
            // The format argument is ignored and a NIfTI importer is returned for any value.
            return new NiftiImporter();
        }

        public static IImageSequenceImporter CreateImageSequenceImporter(ImageSequenceFormat format)
        {
            return new DicomImporter();
        }
    }

    // NIfTI-1, little-endian: dims from the header, voxels scaled by scl_slope/scl_inter.
    class NiftiImporter : IImageFileImporter
    {
        public Task<VolumeDataset> ImportAsync(string filePath)
        {
            byte[] bytes = File.ReadAllBytes(filePath);
            if (bytes.Length > 2 && bytes[0] == 0x1f && bytes[1] == 0x8b)
            {
                using (var gz = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
                using (var plain = new MemoryStream())
                {
                    gz.CopyTo(plain);
                    bytes = plain.ToArray();
                }
            }
            if (bytes.Length < 352 || BitConverter.ToInt32(bytes, 0) != 348)
                throw new InvalidDataException("not a little-endian NIfTI-1 file: " + filePath);
            var dataset = ScriptableObject.CreateInstance<VolumeDataset>();
            dataset.datasetName = Path.GetFileName(filePath);
            int rank = BitConverter.ToInt16(bytes, 40);
            dataset.dimX = BitConverter.ToInt16(bytes, 42);
            dataset.dimY = rank > 1 ? BitConverter.ToInt16(bytes, 44) : 1;
            dataset.dimZ = rank > 2 ? BitConverter.ToInt16(bytes, 46) : 1;
            short type = BitConverter.ToInt16(bytes, 70);
            int offset = (int)BitConverter.ToSingle(bytes, 108);
            float slope = BitConverter.ToSingle(bytes, 112);
            float inter = BitConverter.ToSingle(bytes, 116);
            if (slope == 0f)
            {
                slope = 1f;
                inter = 0f;
            }
            int count = dataset.dimX * dataset.dimY * dataset.dimZ;
            dataset.data = new float[count];
            for (int i = 0; i < count; i++)
                dataset.data[i] = Voxel(bytes, type, offset, i) * slope + inter;
            return Task.FromResult(dataset);
        }

        static float Voxel(byte[] b, short type, int offset, int i)
        {
            switch (type)
            {
                case 2: return b[offset + i];
                case 256: return (sbyte)b[offset + i];
                case 4: return BitConverter.ToInt16(b, offset + i * 2);
                case 512: return BitConverter.ToUInt16(b, offset + i * 2);
                case 8: return BitConverter.ToInt32(b, offset + i * 4);
                case 16: return BitConverter.ToSingle(b, offset + i * 4);
                case 64: return (float)BitConverter.ToDouble(b, offset + i * 8);
                default: throw new InvalidDataException("unsupported NIfTI datatype " + type);
            }
        }
    }

    class DicomImporter : IImageSequenceImporter
    {
        class Series : IImageSequenceSeries
        {
            public string[] files;
        }

        public Task<IEnumerable<IImageSequenceSeries>> LoadSeriesAsync(IEnumerable<string> files, ImageSequenceImportSettings settings)
        {
            string[] list = files.ToArray();
            IEnumerable<IImageSequenceSeries> series = list.Length == 0 ? new IImageSequenceSeries[0] : new[] { new Series { files = list } };
            return Task.FromResult(series);
        }

        public Task<VolumeDataset> ImportSeriesAsync(IImageSequenceSeries series, ImageSequenceImportSettings settings)
        {
            string[] files = ((Series)series).files;
            var dataset = ScriptableObject.CreateInstance<VolumeDataset>();
            dataset.datasetName = Path.GetFileName(Path.GetDirectoryName(files[0]));
            // Each file counts as one zero-valued voxel along Z, so the dataset is 1 by 1 by the
            // file count, where the asset's importer takes width and height from the images'
            // pixels.
            dataset.dimX = 1;
            dataset.dimY = 1;
            dataset.dimZ = files.Length;
            dataset.data = new float[files.Length];
            return Task.FromResult(dataset);
        }
    }
}
