using System;
using System.Linq;
using System.Text.Json;
using StandIn.Server;
using Start;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Program.Tests
{
    public class DesignerTests
    {
        static Store Store
        {
            get { return ServerStandIn.Store; }
        }

        static string Obj(string name, float x, float y, float z)
        {
            // Builds one object entry with identity rotation (w 1) and unit scale. Invariant
            // formatting keeps 0.4f as "0.4" under a comma-decimal culture, and the doubled braces
            // are literal JSON braces.
            return FormattableString.Invariant($"{{\"objectName\":\"{name}\",\"position\":{{\"x\":{x},\"y\":{y},\"z\":{z}}},\"rotation\":{{\"x\":0,\"y\":0,\"z\":0,\"w\":1}},\"scale\":{{\"x\":1,\"y\":1,\"z\":1}}}}");
        }

        // A layout the teacher saved earlier, with its picture.
        static Layout Seed(string name, params string[] objects)
        {
            // Ids come from the name with its spaces removed, for example "Science Corner" gives
            // "scene-ScienceCorner".
            var layout = new Layout { _id = "scene-" + name.Replace(" ", ""), referenceId = "ref-" + name.Replace(" ", ""), teacherId = "u1", name = name };
            // The entries are joined into one JSON array, which becomes the layout's data.
            layout.data = JsonDocument.Parse("[" + string.Join(",", objects) + "]").RootElement;
            layout.newPics.Add("https://server.example/scene-pics/" + layout._id + "/front.png");
            // The PNG is stored under the same "<id>/front.png" key that ends the picture URL
            // above.
            Store.Pictures[layout._id + "/front.png"] = new Texture2D(640, 360).EncodeToPNG();
            Store.Layouts.Add(layout);
            return layout;
        }

        static void ToDesigner()
        {
            Player.TeacherLogin();
            Player.Press("SceneDesignerModeButton");
            Player.Press("AcceptButton");
            Assert.True(Player.InScene("CustomSceneDesigner"));
            Settle();
        }

        // Each fetch of the layouts, three as a gallery opens, loads the picked one again.
        static void Settle()
        {
            // The condition never holds, so the wait always runs to its full 1.5f limit and its
            // result is ignored.
            Player.Until(() => false, 1.5f);
        }

        static void Move(string name, float x, float y, float z, string yaw = "")
        {
            // The target is sent as space-separated "x y z yaw" in invariant culture. An empty yaw
            // leaves only a trailing space, and the two frames let placement and snapping run.
            Assert.StartsWith("moved", Device.Move(name, FormattableString.Invariant($"{x} {y} {z} {yaw}")));
            Player.Frames(2);
        }

        static void Slide(string name, float value)
        {
            // The value is formatted the same way on both sides, so 0.8f matches a reply ending in
            // "set to 0.8".
            Assert.EndsWith("set to " + value.ToString(System.Globalization.CultureInfo.InvariantCulture), Device.Set(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            Player.Frames(5);
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            // The tolerance is a 0.001 distance, and a failure message shows both vectors.
            Assert.True(Vector3.Distance(expected, actual) < 0.001f, $"{expected} != {actual}");
        }

        static bool Snapped(GameObject go)
        {
            return go.GetComponent<SnapableObject>().cso.hasSnapped;
        }

        // A designer object of that name in the room (its palette button is labelled so too).
        static bool Placed(string name)
        {
            // Only objects active in the hierarchy count, so a removed or disabled object is not
            // counted as placed.
            return Engine.SceneObjects().Any(g => g.name == name && g.activeInHierarchy);
        }

        static GameObject SpawnStand()
        {
            // F1 spawns a stand, which is looked up by name two frames later.
            Engine.PressKey(KeyCode.F1);
            Player.Frames(2);
            return Device.Find("Stand");
        }

        [Fact]
        public void ALargeObjectSnapsToTheFloorAndASmallOneOnlyOntoAStand()
        {
            Player.Boot();
            Seed("Kit", Obj("Microscope", 1, 0.1f, 0));
            ToDesigner();
            Player.Press("LoadSceneButton0");
            Assert.True(Placed("Microscope"));
            GameObject stand = SpawnStand();
            Player.Press("SnapPointsToggle");

            Move("Stand", -1, 0.4f, 2);
            Near(new Vector3(-1, 0.4f, 2), stand.transform.position);
            // The stand is large enough to snap to the floor where it is dropped.
            Assert.True(Snapped(stand));
            Player.Press("GenerateSnapPointsButton");
            // Generating snap points gives the stand six snappers and shows the add-row control.
            Assert.Equal(6, stand.transform.Find("SnapPoints").GetComponentsInChildren<ObjectSnapper>().Length);
            Assert.True(Player.Active("AddRowButton"));

            GameObject microscope = Device.Find("Microscope");
            Move("Microscope", 1, 0.1f, 2);
            Near(new Vector3(1, 0.1f, 2), microscope.transform.position);
            // The small microscope stays where it is dropped on the floor but does not snap.
            Assert.False(Snapped(microscope));
            Move("Microscope", -1, 0.9f, 1.8f);
            Assert.True(Snapped(microscope));
            Assert.Same(stand.transform, microscope.transform.parent);
            // Dropped near the stand's top, it becomes the stand's child and settles 0.02 lower,
            // at y 0.88.
            Near(new Vector3(-1, 0.88f, 1.8f), microscope.transform.position);
        }

        [Fact]
        public void ThePaletteIsPagedAndSearchedAndSpawnsItsObjects()
        {
            Player.Boot();
            ToDesigner();
            // Stand is on page 1 and Microscope is on page 2.
            Assert.Equal("1/2", Player.Text("PalettePageText"));
            Assert.True(Player.Active("SpawnBtn_Stand"));
            Assert.False(Player.Active("SpawnBtn_Microscope"));
            Player.Press("NextPaletteButton");
            Assert.Equal("2/2", Player.Text("PalettePageText"));
            Assert.True(Player.Active("SpawnBtn_Microscope"));
            Assert.False(Player.Active("SpawnBtn_Stand"));

            Player.Type("PaletteSearchInput", "furniture");
            // The search narrows the palette to a single page that holds Desk.
            Assert.Equal("1/1", Player.Text("PalettePageText"));
            Assert.True(Player.Active("SpawnBtn_Desk"));
            Assert.False(Player.Active("SpawnBtn_Microscope"));
            Player.Press("SpawnBtn_Desk");
            Assert.True(Placed("Desk"));

            // The environment kit's object from the server gets a button and its model is placed.
            Assert.True(Player.Until(() => Player.Active("MarketBtn_Desk") && Placed("desk") && !ProductAPIManager.instance.isLoadingModel));
        }

        [Fact]
        public void AnObjectIsScaledRaisedTurnedToAQuarterAndThrownAway()
        {
            Player.Boot();
            Seed("Desks", Obj("Desk", 0, 0.4f, -1));
            ToDesigner();
            Player.Press("LoadSceneButton0");
            GameObject desk = Device.Find("Desk");

            Slide("ScaleSlider", 0.8f);
            // Slider 0.8 sets both the model and the collider to 0.8 × (0.9, 1.2, 0.9).
            Near(new Vector3(0.72f, 0.96f, 0.72f), desk.transform.Find("Model").localScale);
            Near(new Vector3(0.72f, 0.96f, 0.72f), desk.GetComponent<BoxCollider>().size);
            Slide("HeightSlider", 0.5f);
            // Slider 0.5 raises the desk from 0.4 to 0.45, which is 0.1 m per slider unit.
            Assert.Equal(0.45f, desk.transform.position.y, 3);
            Move("Desk", 0, 0.4f, -1, "100");
            Engine.Run(1f);
            // A yaw of 100 ends as a quarter turn of 90 after a second.
            Assert.InRange(desk.transform.eulerAngles.y, 89.9f, 90.1f);

            Move("Desk", 2.5f, 0.5f, 0);
            Assert.False(Placed("Desk"));
            // Moving the desk to (2.5,0.5,0) removes it, along with its entry in the spawner's
            // list.
            Assert.Empty(CustomSceneObjectSpawner.instance.spawnedObjects);
        }

        [Fact]
        public void TheLocalSaveListsTheSnappedObjects()
        {
            Player.Boot();
            ToDesigner();
            SpawnStand();
            Player.Press("SnapPointsToggle");
            Move("Stand", -1, 0.4f, 2);
            Player.Type("SceneNameInput", "Corner");
            Player.Press("SaveSceneButton");
            string saved = System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "Corner.json"));
            // The local file is indented JSON, hence the space after the colon.
            Assert.Contains("\"objectName\": \"Stand\"", saved);
        }

        [Fact]
        public void ALayoutIsSavedWithItsPicturesThenUpdatedAndDeleted()
        {
            Player.Boot();
            ToDesigner();
            Player.Press("SaveSceneButton");
            // Saving without a name only shows this notice.
            Assert.Equal("Lütfen geçerli bir sahne adı girin.", Player.Notice);
            SpawnStand();
            Player.Press("SnapPointsToggle");
            Move("Stand", -1, 0.4f, 2);

            Player.Type("SceneNameInput", "ScienceCorner");
            Player.Press("SaveSceneButton");
            Assert.True(Player.Until(() => Store.Layouts.Count == 1 && Store.Layouts[0].newPics.Count == 2));
            Layout layout = Store.Layouts[0];
            // The typed "ScienceCorner" is saved with a space before the capital letter.
            Assert.Equal("Science Corner", layout.name);
            Assert.Equal("Stand", layout.data[0].GetProperty("objectName").GetString());
            Assert.Equal(-1f, layout.data[0].GetProperty("position").GetProperty("x").GetSingle());
            Assert.Equal("Scene \"Science Corner\" succesfully saved!", Player.Notice);
            // Bytes 1 to 3 of each stored picture must read "PNG", as in the PNG signature.
            Assert.True(Store.Pictures.Values.All(png => png.Length > 8 && png[1] == 'P' && png[2] == 'N' && png[3] == 'G'));

            // Waits out the gallery refetches before the next save.
            Settle();
            Move("Stand", 0, 0.4f, 2);
            Player.Press("SaveSceneButton");
            // The name already exists, so saving asks before overriding.
            Assert.True(Player.Active("OverrideGUI"));
            Player.Press("OverrideSceneButton");
            Assert.True(Player.Until(() => Player.Notice == "Scene Science Corner updated successfully."));
            Assert.Equal(0f, layout.data[0].GetProperty("position").GetProperty("x").GetSingle());
            // Overriding moves the two earlier pictures to oldPics.
            Assert.True(Player.Until(() => layout.oldPics.Count == 2));
            Assert.False(Player.Active("OverrideGUI"));

            Player.Press("RefreshScenesButton");
            Assert.True(Player.Until(() => Player.Active("Science Corner")));
            Player.Press("Science Corner");
            Player.Press("DeleteSceneButton");
            // Deleting the layout picked from the refreshed list empties the store.
            Assert.True(Player.Until(() => Store.Layouts.Count == 0));
        }

        [Fact]
        public void TheGalleriesListTheLayoutsAndTheTeacherPicksOne()
        {
            Player.Boot();
            Seed("Lab", Obj("Stand", -1, 0.4f, 2));
            Layout pick = Seed("Theatre", Obj("Desk", 1, 0.4f, 2));
            ToDesigner();
            // Theatre, seeded second, is listed at index 1.
            Assert.True(Player.Until(() => Device.Find("LoadSceneName1")?.GetComponent<TMP_Text>().text == "Theatre"));
            Player.Press("LoadSceneButton1");
            Assert.True(Player.Until(() => Placed("Desk") && !Placed("Stand")));

            Player.Press("GameManagerButton");
            Assert.True(Player.InScene("GameManager"));
            Player.Press("MultiplayerModeButton");
            Player.Press("AcceptButton");
            Assert.True(Player.InScene("HandMenuLayoutExamples"));
            // The room list stays hidden, at zero scale, until a custom layout is chosen.
            Assert.Equal(Vector3.zero, Device.Find("RoomListPanel").transform.localScale);
            Player.Press("CustomSceneButton");
            Assert.Equal(Vector3.one, Device.Find("SceneSelector").transform.localScale);
            Assert.True(Player.Until(() => Player.Active("Theatre") && Device.Find("Picture")?.GetComponent<SpriteRenderer>().sprite != null));
            Engine.Run(1f);
            Player.Press("Theatre");
            // The large picture is 512 wide, whereas the seeded PNG is 640 wide.
            Assert.Equal(512, Device.Find("LargePicture").GetComponent<SpriteRenderer>().sprite.texture.width);
            Player.Press("SelectSceneButton");

            Assert.Equal("Theatre scene is loaded. ", Player.Notice);
            Assert.Equal(pick._id, CustomSceneManager.instance.selectedSceneID);
            // Choosing the layout shows the room list again and closes the default-or-custom
            // window.
            Assert.Equal(Vector3.one, Device.Find("RoomListPanel").transform.localScale);
            Assert.False(Player.Active("DefaultOrCustomWindow"));
        }

        [Fact]
        public void TheDefaultClassroomGetsNoSavedLayout()
        {
            Player.Boot();
            Seed("Lab", Obj("Stand", -1, 0.4f, 2));
            Player.ToLessons("teacher@school.example", "teacher123");
            Player.Press("DefaultSceneButton");
            Settle();
            // Choosing the default classroom places none of the seeded layout's objects, neither
            // in the lessons scene nor in the class.
            Assert.False(Placed("Stand"));
            Player.EnterRoom("Anatomy 101");
            Player.Press("GoClassButton");
            Assert.True(Player.InScene("Class 1"));
            Settle();
            Assert.False(Placed("Stand"));
        }

        [Fact]
        public void ThePickedLayoutReplacesTheClassModules()
        {
            Player.Boot();
            Seed("Lab", Obj("Stand", -1, 0.4f, 2));
            Seed("Cinema", Obj("VideoPlayer", 0, 1.5f, 3), Obj("Desk", 1, 0.4f, 2));
            Player.ToLessons("teacher@school.example", "teacher123");
            Player.Press("CustomSceneButton");
            Assert.True(Player.Until(() => Player.Active("Cinema")));
            Engine.Run(1f);
            Player.Press("Cinema");
            Player.Press("SelectSceneButton");
            Player.EnterRoom("Anatomy 101");
            // "ada" joins before the teacher enters the class.
            PhotonStandIn.Join("ada");
            Player.Press("GoClassButton");
            Assert.True(Player.InScene("Class 1"));

            Assert.True(Player.Until(() => Player.Active("Desk")));
            Near(new Vector3(1, 0.4f, 2), Device.Find("Desk").transform.position);
            Assert.True(Player.Active("VideosAndSlides"));
            // The layout's VideoPlayer entry moves the existing VideosAndSlides module to
            // (0,1.5,3) and spawns no VideoPlayer object.
            Near(new Vector3(0, 1.5f, 3), Device.Find("VideosAndSlides").transform.position);
            Assert.False(Player.Active("Stand"));
            Assert.False(Player.Active("VideoPlayer"));
        }

        [Fact]
        public void AModuleObjectNamedOtherwiseIsPlacedByTheLayout()
        {
            Player.Boot();
            ToDesigner();
            var boards = new GameObject("Boards");
            var modules = new GameObject("Modules");
            // The module manager's object is inactive, so its Awake runs only when it is
            // activated, after the module entry is added.
            modules.SetActive(false);
            modules.AddComponent<CustomSceneClassroomModuleManager>().modules.Add(new CustomSceneClassroomModuleManager.ModuleData { module = ClassroomModule.VideosAndSlides, gameObject = boards });
            modules.SetActive(true);
            System.IO.File.WriteAllText(System.IO.Path.Combine(Application.persistentDataPath, "Cinema.json"), "{\"objects\":[" + Obj("VideoPlayer", 0, 1.5f, 3) + "]}");
            Player.Type("SceneNameInput", "Cinema");
            // F9 loads the local file named in the input, and its VideoPlayer entry moves the
            // "Boards" object.
            Engine.PressKey(KeyCode.F9);
            Player.Frames(2);
            Near(new Vector3(0, 1.5f, 3), boards.transform.position);
        }

        [Fact]
        public void EachHeightSlideMovesTheObjectByItsOwnChange()
        {
            Player.Boot();
            Seed("Desks", Obj("Desk", 0, 0.4f, -1));
            ToDesigner();
            Player.Press("LoadSceneButton0");
            Slide("HeightSlider", 0.5f);
            Slide("HeightSlider", 0.6f);
            // The second slide adds only its change: 0.6 − 0.5 = 0.1 gives 0.01 m, on top of 0.45.
            Assert.Equal(0.46f, Device.Find("Desk").transform.position.y, 3);
        }

        [Fact]
        public void TheSortedPaletteKeepsItsOrderOnTheNextPage()
        {
            Player.Boot();
            ToDesigner();
            Assert.EndsWith("set to 1", Device.Set("PaletteSortDropdown", "1"));
            // Sort option 1 puts VideoPlayer and Microscope on page 1 and moves Desk to page 2.
            Assert.True(Player.Active("SpawnBtn_VideoPlayer") && Player.Active("SpawnBtn_Microscope") && !Player.Active("SpawnBtn_Desk"));
            Player.Press("NextPaletteButton");
            Assert.Equal("2/2", Player.Text("PalettePageText"));
            Assert.True(Player.Active("SpawnBtn_Desk"));
            Assert.False(Player.Active("SpawnBtn_Microscope"));
        }

        [Fact]
        public void ASpawnLeftOnTheSpawnPointIsReplacedWithItsBase()
        {
            Player.Boot();
            ToDesigner();
            Player.Press("SpawnBtn_Desk");
            Player.Press("SpawnBtn_Desk");
            Player.Frames(2);
            // A second spawn replaces the unmoved first one, leaving a single base and a single
            // spawned object.
            Assert.Single(Engine.SceneObjects(), g => g.name == "SceneObjectBase" && g.activeInHierarchy);
            Assert.Single(CustomSceneObjectSpawner.instance.spawnedObjects);
        }

        [Fact]
        public void TheServerGetsOnlyTheSnappedObjects()
        {
            Player.Boot();
            ToDesigner();
            SpawnStand();
            Player.Press("SnapPointsToggle");
            Move("Stand", -1, 0.4f, 2);
            Player.Press("SpawnBtn_Desk");
            Player.Type("SceneNameInput", "Corner");
            Player.Press("SaveSceneButton");
            Assert.True(Player.Until(() => Store.Layouts.Count == 1 && Store.Layouts[0].newPics.Count == 2));
            // Only the snapped stand is sent; the unsnapped desk is left out, both when first
            // saving and when overriding.
            Assert.Equal(1, Store.Layouts[0].data.GetArrayLength());

            Settle();
            Player.Press("SaveSceneButton");
            Player.Press("OverrideSceneButton");
            Assert.True(Player.Until(() => Player.Notice == "Scene Corner updated successfully."));
            Assert.Equal(1, Store.Layouts[0].data.GetArrayLength());
        }

        [Fact]
        public void ASmallObjectOverAFloorPointStaysInTheHand()
        {
            Player.Boot();
            Seed("Kit", Obj("Microscope", 1, 0.1f, 0));
            ToDesigner();
            Player.Press("LoadSceneButton0");
            Player.Press("SnapPointsToggle");
            Device.Move("Microscope", "1 0.12 2");
            Player.Frames(1);
            // The small microscope over a floor snap point stays manipulable instead of snapping.
            Assert.True(Device.Find("Microscope").GetComponent<Microsoft.MixedReality.Toolkit.UI.ObjectManipulator>().enabled);
        }
    }
}
