/*
 * Builds the custom scene designer and the layout choice shown over the lesson list. The
 * sceneObjects table feeds two places. LayoutManager loads a prefab for each entry into the
 * spawner's list in the same order, and DesignerPrefabs registers a SceneObject factory for each
 * entry under the same name. CustomSceneDesigner builds the layout manager and module list first,
 * then the snap points, palettes, trash bin, save menu, gallery and load slots, wired to that
 * manager. LayoutSelection reuses LayoutManager and Gallery for the lesson list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

namespace Start
{
    // The custom scene designer and the saved classroom layouts: the designer room with its snap
    // points and galleries, the lesson list's choice of a layout, and the class modules a layout
    // replaces.
    public static partial class Scenes
    {
        // What a layout may hold: name, category, small, stand.
        static readonly (string name, string category, bool small, bool stand)[] sceneObjects =
        {
            ("Stand", "furniture", false, true), ("Desk", "furniture", false, false),
            ("VideoPlayer", "media", false, false), ("Microscope", "science", true, false)
        };

        static void CustomSceneDesigner()
        {
            Camera();
            // ClassroomModules looks modules up among the roots made so far, so it only finds
            // roots built before this call.
            CustomSceneManager manager = LayoutManager();
            ClassroomModules();
            WebGL();

            // The room's snap points for large objects, live while an object is held.
            GameObject snappers = Root("Snappers");
            CustomSceneActivateSnappers activate = snappers.AddComponent<CustomSceneActivateSnappers>();
            activate.triggerParent = Child(snappers.transform, "FloorSnapPoints", false);
            for (int i = 0; i < 3; i++)
                SnapPoint(activate.triggerParent.transform, "FloorSnapPoint" + (i + 1), 0.3f, false).transform.localPosition = new Vector3(i - 1, 0f, 2f);
            // The toggle's value goes to a callback component on the Snappers root, beside the
            // activator.
            Child<Toggle>(snappers.transform, "SnapPointsToggle").onValueChanged.AddListener(snappers.AddComponent<CustomSceneActivateSnappersCallback>().OnActivateSnappers);
            // The palette: a spawn button for each object, paged and searched; the environment kit's
            // objects from the server in a palette of their own.
            GameObject paletteRoot = Root("ObjectPalette");
            PagingSystem palette = Child<PagingSystem>(paletteRoot.transform, "PaletteButtons");
            // The palette spawns through the spawner on the layout manager, three buttons per
            // page, with search, filter and sort.
            palette.spawner = manager.GetComponent<CustomSceneObjectSpawner>();
            palette.spawnButtonPrefab = Resources.Load<GameObject>("SpawnButton");
            palette.itemsPerPage = 3;
            palette.prevButton = Clickable(paletteRoot.transform, "PreviousPaletteButton", palette.PrevPage).gameObject;
            palette.nextButton = Clickable(paletteRoot.transform, "NextPaletteButton", palette.NextPage).gameObject;
            palette.pageText = Child<TextMeshPro>(paletteRoot.transform, "PalettePageText");
            palette.searchInput = Field(paletteRoot.transform, "PaletteSearchInput");
            palette.filterDropdown = Child<TMP_Dropdown>(paletteRoot.transform, "PaletteFilterDropdown");
            palette.sortDropdown = Child<TMP_Dropdown>(paletteRoot.transform, "PaletteSortDropdown");
            // The environment kit palette lives under the product manager's object and uses
            // KitButton, which is a spawn button plus ModelButton.
            ProductAPIManager products = ProductManager("EnvironmentKit");
            products.isEnvironmentKit = true;
            GameObject kit = products.gameObject;
            PagingSystem kitPalette = Child<PagingSystem>(kit.transform, "KitPaletteButtons");
            kitPalette.isMarketplace = true;
            kitPalette.marketplaceButtonPrefab = Resources.Load<GameObject>("KitButton");

            GameObject bin = Root("TrashBin");
            bin.transform.position = new Vector3(2.5f, 0.5f, 0f);
            // A trigger box at (2.5, 0.5, 0), on the same object as CustomObjectDestroyer.
            bin.AddComponent<BoxCollider>().isTrigger = true;
            bin.AddComponent<CustomObjectDestroyer>();

            GameObject menu = Root("DesignerMenu");
            // The name input's text component is the manager's own saveNameText, so the typed name
            // lands in the text the manager holds.
            Field(menu.transform, "SceneNameInput").textComponent = manager.saveNameText;
            Clickable(menu.transform, "SaveSceneButton", manager.SaveScene);
            // The override panel is built with the false flag; its two buttons either call
            // UpdateScene or hide the panel again.
            manager.overrideGUI = Child(menu.transform, "OverrideGUI", false);
            Clickable(manager.overrideGUI.transform, "OverrideSceneButton", manager.UpdateScene);
            Clickable(manager.overrideGUI.transform, "CancelOverrideButton", () => manager.overrideGUI.SetActive(false));
            SceneLoaderGeneral loader = menu.AddComponent<SceneLoaderGeneral>();
            Clickable(menu.transform, "GameManagerButton", () => loader.LoadScene("GameManager"));
            ScreenshotUploader uploader = Root("ScreenshotUploader").AddComponent<ScreenshotUploader>();
            // Two capture points, front then back, both children of the uploader.
            uploader.capturePoints = new List<Transform> { Child(uploader.transform, "FrontCapturePoint").transform, Child(uploader.transform, "BackCapturePoint").transform };

            // The saved layouts: the gallery with the large preview, and the load buttons.
            DynamicSceneLoadManager gallery = Gallery("SceneGallery");
            // The delete button sits in the large preview and calls OnDeleteScene on the large
            // image.
            Clickable(gallery.largeImageContainer.transform, "DeleteSceneButton", gallery.largeImage.OnDeleteScene);
            CustomSceneWebLoadManager loads = Root("WebSceneLoader").AddComponent<CustomSceneWebLoadManager>();
            loads.loadButtons = new List<CustomSceneLoadButton>();
            for (int i = 0; i < 4; i++)
            {
                GameObject slot = Child(loads.transform, "LoadSlot" + i);
                // CustomSceneLoadButton goes on the same object as the slot's Interactable, so
                // GetComponent finds that Interactable and its click calls LoadScene.
                CustomSceneLoadButton load = Clickable(slot.transform, "LoadSceneButton" + i).gameObject.AddComponent<CustomSceneLoadButton>();
                load.GetComponent<Interactable>().OnClick.AddListener(load.LoadScene);
                // Slot i's label is LoadSceneName i; the four slots, 0 to 3, are added to
                // loadButtons in order.
                load.sceneName = Child<TextMeshPro>(slot.transform, "LoadSceneName" + i);
                loads.loadButtons.Add(load);
            }
            // ChangePage(true) moves forward and ChangePage(false) moves back.
            loads.nextPageButton = Clickable(loads.transform, "NextLoadPageButton", () => loads.ChangePage(true)).gameObject;
            loads.previousPageButton = Clickable(loads.transform, "PreviousLoadPageButton", () => loads.ChangePage(false)).gameObject;
            ActivateRoots();
        }

        // The layout manager and its spawner, kept across scene loads so that the layout picked in
        // the lesson list reaches "Class 1"; a newer one replaces the older.
        static CustomSceneManager LayoutManager()
        {
            GameObject go = Root("CustomSceneManager");
            go.AddComponent<ObjectPersistence>();
            CustomSceneObjectSpawner spawner = go.AddComponent<CustomSceneObjectSpawner>();
            spawner.baseObjectPrefab = Resources.Load<GameObject>("SceneObjectBase");
            // One prefab per sceneObjects entry, in array order, so spawnablePrefabs[i] matches
            // sceneObjects[i]; the names are the keys DesignerPrefabs registers.
            spawner.spawnablePrefabs = sceneObjects.Select(o => Resources.Load<GameObject>(o.name)).ToList();
            spawner.SpawnedObjectsMainParent = Child(go.transform, "SpawnPoint").transform;
            // Spawned objects go under this point, 0.4 up and 1 forward of the manager.
            spawner.SpawnedObjectsMainParent.localPosition = new Vector3(0f, 0.4f, 1f);
            CustomSceneManager manager = go.AddComponent<CustomSceneManager>();
            manager.saveNameText = Child<TextMeshProUGUI>(go.transform, "SaveNameText");
            return manager;
        }

        // The class modules a layout replaces: the scene's object named after each module (the
        // boards are VideosAndSlides), or a placeholder where the scene has none.
        static void ClassroomModules()
        {
            var modules = new List<CustomSceneClassroomModuleManager.ModuleData>();
            foreach (ClassroomModule module in Enum.GetValues(typeof(ClassroomModule)))
                modules.Add(new CustomSceneClassroomModuleManager.ModuleData { module = module, gameObject = roots.Find(r => r.name == module.ToString()) ?? Root(module.ToString()) });
            Root("ClassroomModules").AddComponent<CustomSceneClassroomModuleManager>().modules = modules;
        }

        // The lesson list asks a teacher for the default classroom or a saved layout, then shows
        // the courses.
        static void LayoutSelection(Transform courses)
        {
            // The lesson list builds its own layout manager, so the chosen layout can travel to
            // the class scene.
            LayoutManager();
            GameObject window = Root("SceneSelection");
            CustomSceneWindowCourseSelectScene select = window.AddComponent<CustomSceneWindowCourseSelectScene>();
            select.coursesTransform = courses;
            select.defaultOrCustomWindow = Child(window.transform, "DefaultOrCustomWindow");
            // Both buttons live in DefaultOrCustomWindow; the default button calls OnSceneSelected
            // directly, and the custom button calls OnCustomScene.
            Clickable(select.defaultOrCustomWindow.transform, "DefaultSceneButton", select.OnSceneSelected);
            Clickable(select.defaultOrCustomWindow.transform, "CustomSceneButton", select.OnCustomScene);
            DynamicSceneLoadManager gallery = Gallery("SceneSelector");
            select.sceneSelector = gallery.gameObject;
            SceneSelectionInfoPopupUI popup = window.AddComponent<SceneSelectionInfoPopupUI>();
            // The popup's label is the large preview's label object, so it shows the name of the
            // scene in the preview.
            popup.labelText = gallery.largeImage.sceneLabel;
            // Select runs OnSceneSelected and then the popup's ShowSelectedSceneInfo, in the order
            // they were added.
            Clickable(gallery.largeImageContainer.transform, "SelectSceneButton", select.OnSceneSelected).OnClick.AddListener(popup.ShowSelectedSceneInfo);
        }

        static DynamicSceneLoadManager Gallery(string name)
        {
            DynamicSceneLoadManager gallery = Root(name).AddComponent<DynamicSceneLoadManager>();
            // The gallery keeps the CustomSceneSelectButton component of the registered
            // SceneSelectButton prefab, not its GameObject.
            gallery.buttonPrefab = Resources.Load<GameObject>("SceneSelectButton").GetComponent<CustomSceneSelectButton>();
            gallery.gridCollection = Child<GridObjectCollection>(gallery.transform, "SceneButtons");
            // Buttons go under the grid's own transform, the same object as gridCollection.
            gallery.buttonsParent = gallery.gridCollection.transform;
            gallery.nextPageButton = Clickable(gallery.transform, "NextScenesButton");
            gallery.prevPageButton = Clickable(gallery.transform, "PreviousScenesButton");
            gallery.pageIndicatorText = Child<TextMeshPro>(gallery.transform, "ScenePageText");
            Clickable(gallery.transform, "RefreshScenesButton", gallery.LoadScenesFromManager);
            // The preview container carries the false flag; the LargeImage inside is marked
            // isLargeImageButton and has its own picture and label.
            gallery.largeImageContainer = Child(gallery.transform, "LargeImageContainer", false);
            gallery.largeImage = Child<CustomSceneSelectButton>(gallery.largeImageContainer.transform, "LargeImage");
            gallery.largeImage.isLargeImageButton = true;
            gallery.largeImage.spriteRenderer = Child<SpriteRenderer>(gallery.largeImage.transform, "LargePicture");
            gallery.largeImage.sceneLabel = Child<TextMeshPro>(gallery.largeImage.transform, "LargeSceneLabel");
            return gallery;
        }

        static ObjectSnapper SnapPoint(Transform parent, string name, float size, bool small)
        {
            ObjectSnapper snapper = Child<ObjectSnapper>(parent, name);
            // Every snapper made here is marked as environment kit, and small decides whether it
            // takes small objects; the trigger box has sides of length size, so 0.3 gives a 0.3
            // cube.
            snapper.isEnvironmentKit = true;
            snapper.isSmallObjectSnapper = small;
            snapper.meshRenderer = snapper.gameObject.AddComponent<MeshRenderer>();
            BoxCollider box = snapper.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = Vector3.one * size;
            return snapper;
        }

        // A designer object: grabbed and snapped, scaled and raised by its sliders, turned to a
        // quarter turn; a stand makes snap points for small objects on request.
        static GameObject SceneObject(string name, string category, bool small, bool stand)
        {
            var go = new GameObject(name);
            // A kinematic body with a box collider, so the object can be grabbed and can touch
            // snap triggers without falling.
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<BoxCollider>();
            go.AddComponent<ObjectManipulator>();
            SnapableObject snap = go.AddComponent<SnapableObject>();
            snap.isSmallObject = small;
            snap.isStand = stand;
            snap.cso = go.AddComponent<CustomSceneObject>();
            snap.cso.category = category;
            go.AddComponent<YAxisLock>();
            go.AddComponent<RotationController>();
            GameObject model = Child(go.transform, "Model");
            model.AddComponent<MeshRenderer>();
            // Small models are 0.2 cubes and large ones 0.6 by 0.8 by 0.6; ObjectScaler then
            // scales this Model child, not the root.
            model.transform.localScale = small ? Vector3.one * 0.2f : new Vector3(0.6f, 0.8f, 0.6f);
            ObjectScaler scaler = go.AddComponent<ObjectScaler>();
            scaler.toScaleObject = model.transform;

            GameObject menu = Child(go.transform, "ObjectMenu");
            PinchSlider scale = Child<PinchSlider>(menu.transform, "ScaleSlider");
            ObjectScalerCallback scaling = scale.gameObject.AddComponent<ObjectScalerCallback>();
            scaling.objectScaler = scaler;
            scale.OnValueUpdated.AddListener(scaling.OnSliderMove);
            PinchSlider height = Child<PinchSlider>(menu.transform, "HeightSlider");
            // Height starts at 0; the mover moves the root and knows the scaler, and the end of a
            // slider drag calls OnManipulationDone through a persistent listener.
            height.SliderValue = 0f;
            ObjectMover mover = height.gameObject.AddComponent<ObjectMover>();
            mover.targetTransform = go.transform;
            mover.objectScaler = scaler;
            height.OnValueUpdated.AddListener(mover.OnSliderMove);
            height.OnInteractionEnded.AddPersistentListener(mover.OnManipulationDone);
            Set(height.gameObject.AddComponent<VerticalPosShowUI>(), "snapableObject", snap);

            SnapPointsGenerator points = go.AddComponent<SnapPointsGenerator>();
            points.snapPointPrefab = Resources.Load<GameObject>("SnapPoint");
            // Generated points go under a SnapPoints child built with the false flag, and the same
            // object is the SnapableObject's childSnapperParent.
            points.snapPointsParent = Child(go.transform, "SnapPoints", false).transform;
            snap.childSnapperParent = points.snapPointsParent.gameObject;
            GenerateSnapPointsUI pointsMenu = Child<GenerateSnapPointsUI>(menu.transform, "SnapPointsMenu");
            Set(pointsMenu, "snapableObject", snap);
            Set(pointsMenu, "snapPointsGenerator", points);
            // Order: add row, remove row, add column, remove column.
            Set(pointsMenu, "snapAmountCheckerButtons", new List<GameObject>
            {
                Clickable(menu.transform, "AddRowButton", points.IncreaseRows).gameObject, Clickable(menu.transform, "RemoveRowButton", points.DecreaseRows).gameObject,
                Clickable(menu.transform, "AddColumnButton", points.IncreaseColumns).gameObject, Clickable(menu.transform, "RemoveColumnButton", points.DecreaseColumns).gameObject
            });
            Clickable(pointsMenu.transform, "GenerateSnapPointsButton", pointsMenu.GenerateSnapPointsButtons);
            return go;
        }

        // A palette button, green for a small object and blue for a large one.
        static GameObject SpawnButton(string name)
        {
            GameObject button = Clickable(null, name).gameObject;
            SpawnButtonType type = button.AddComponent<SpawnButtonType>();
            // Two materials, named Green and Blue, that the button type holds for small and large
            // objects.
            type.GreenMat = new Material((Shader)null) { name = "Green" };
            type.BlueMat = new Material((Shader)null) { name = "Blue" };
            Set(type, "FrontplateObject", Child<MeshRenderer>(button.transform, "FrontPlate").gameObject);
            return button;
        }

        static void DesignerPrefabs()
        {
            Engine.Prefabs["SceneObjectBase"] = () => new GameObject("SceneObjectBase");
            Engine.Prefabs["SnapPoint"] = () =>
            {
                ObjectSnapper point = SnapPoint(null, "SnapPoint", 1f, true);
                // A unit trigger box on an object scaled to 0.1, so the point is a 0.1 cube before
                // any parent scale; small is true, so it takes small objects.
                point.transform.localScale = Vector3.one * 0.1f;
                return point.gameObject;
            };
            // C# foreach gives each pass its own o, so each lambda builds the object of its own
            // entry rather than the last one.
            foreach (var o in sceneObjects)
                Engine.Prefabs[o.name] = () => SceneObject(o.name, o.category, o.small, o.stand);
            Engine.Prefabs["SpawnButton"] = () => SpawnButton("SpawnButton");
            Engine.Prefabs["KitButton"] = () =>
            {
                GameObject button = SpawnButton("KitButton");
                button.AddComponent<ModelButton>();
                return button;
            };
            Engine.Prefabs["SceneSelectButton"] = () =>
            {
                var item = new GameObject("SceneSelectButton");
                CustomSceneSelectButton select = item.AddComponent<CustomSceneSelectButton>();
                select.spriteRenderer = Child<SpriteRenderer>(item.transform, "Picture");
                select.sceneLabel = Child<TextMeshPro>(item.transform, "SceneLabel");
                Interactable click = item.AddComponent<Interactable>();
                // Clicking selects the scene and then updates the large preview, in listener
                // order.
                click.OnClick.AddListener(select.OnSceneSelected);
                click.OnClick.AddListener(select.UpdateLargeImage);
                return item;
            };
        }
    }
}
