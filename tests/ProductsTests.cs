/*
 * Drives the product features through scripted presses and frame steps, then checks scene objects,
 * on-screen text and the strings PhotonStandIn.Sent records for outgoing calls. The helpers build
 * on one another: Organs waits for the catalogue's first category label and opens it, LoadProduct
 * presses a product and waits for its model with no load running, and Drag asserts an accepted
 * drag and lets two frames pass. Several tests count matching Sent entries before an action and
 * compare afterwards. They check the increase rather than a total, because setup may already have
 * sent the same call.
 */
using System.Linq;
using Photon.Pun;
using Start;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Program.Tests
{
    public class ProductsTests
    {
        /// <summary>
        /// Reads the world position of the object Device.Find resolves, so tests can compare where
        /// a part is before and after a move.
        /// </summary>
        static Vector3 Position(string name)
        {
            return Device.Find(name).transform.position;
        }

        static void Drag(string part, string place)
        {
            // Only accepted drags return text starting with "dragged"; a refused drag returns
            // other text, such as the "Skull cannot" reply below. The two frames let the scene
            // react before the caller asserts.
            Assert.StartsWith("dragged", Device.Drag(part, place));
            Player.Frames(2);
        }

        // The teacher's class, the catalogue's first category opened.
        static void Organs()
        {
            // Waits for the label instead of pressing at once, because the catalogue fills in
            // later and an early press would open an empty category; ProductButton0 turning active
            // shows the product list is built.
            Assert.True(Player.Until(() => Device.Find("CategoryButton0").transform.Find("IconAndText/TextMeshPro").GetComponent<TMP_Text>().text == "Organs"));
            Player.Press("CategoryButton0");
            Assert.True(Player.Until(() => Player.Active("ProductButton0")));
        }

        static void LoadProduct(string button, string model)
        {
            Player.Press(button);
            // Both conditions are needed: the model object can turn active before
            // ProductAPIManager clears isLoadingModel, and the next press would then meet a load
            // still running.
            Assert.True(Player.Until(() => Player.Active(model) && !ProductAPIManager.instance.isLoadingModel));
        }

        [Fact]
        public void ACategoryListsItsProductsWhoseModelLoadsForEveryoneAndIsRemoved()
        {
            Player.TeacherInClass();
            Organs();
            // The category holds exactly two products: the second button reads Lungs and no third
            // button is shown.
            Assert.Equal("Lungs", Device.Find("ProductButton1").transform.Find("Quad/ProductName").GetComponent<TMP_Text>().text);
            Assert.False(Player.Active("ProductButton2"));

            LoadProduct("ProductButton0", "heart");
            // The model's grandparent is the product container; it holds both the ModelInfo panel
            // and the PhotonView whose ViewID leads the load call.
            Transform product = Device.Find("heart").transform.parent.parent;
            Assert.Equal("https://media.example/models/heart.glb", product.Find("ModelInfo/Quad/URL").GetComponent<TMP_Text>().text);
            // The load goes out with the container's view ID and the model address, targeted to
            // All, so the sender loads through the same call as everyone else.
            Assert.Contains(PhotonStandIn.Sent, s => s.StartsWith("RPC_LoadGLTF(" + product.GetComponent<PhotonView>().ViewID + ", https://media.example/models/heart.glb") && s.EndsWith("to All"));

            // Counting first makes the check independent of removals sent during setup: one press
            // must add exactly one removal to Others, while the local model is gone after a single
            // frame.
            int removals = PhotonStandIn.Sent.Count(s => s == "RPC_Destroy3DModels() to Others");
            Player.Press("DestroyButton");
            Player.Frames(1);
            Assert.False(Player.Active("heart"));
            Assert.Equal(removals + 1, PhotonStandIn.Sent.Count(s => s == "RPC_Destroy3DModels() to Others"));
        }

        [Fact]
        public void TheCatalogueStopsAtItsFreeUseLimit()
        {
            Player.TeacherInClass();
            Organs();
            LoadProduct("ProductButton0", "heart");
            LoadProduct("ProductButton1", "lungs");
            LoadProduct("ProductButton0", "heart");
            // Three loads (heart, lungs, heart again) have succeeded; loads holds how many load
            // calls were sent up to here.
            int loads = PhotonStandIn.Sent.Count(s => s.StartsWith("RPC_LoadGLTF("));

            // The fourth press is refused. The notice names productManager, no further load call
            // is sent, and the heart from the third load stays while lungs stays hidden. Five
            // frames give the refusal time to show.
            Player.Press("ProductButton1");
            Player.Frames(5);
            Assert.Equal("Cannot perform activity: productManager. Limit reached.", Player.Notice);
            Assert.Equal(loads, PhotonStandIn.Sent.Count(s => s.StartsWith("RPC_LoadGLTF(")));
            Assert.True(Player.Active("heart") && !Player.Active("lungs"));
        }

        [Fact]
        public void DemoModeListsTheDemoServersObjects()
        {
            // In a demo room with one student, the catalogue comes from the demo server, whose
            // Organs category lists Brain alone.
            Player.TeacherOpensRoom(demo: true);
            PhotonStandIn.Join("ada");
            Player.Press("GoClassButton");
            Assert.True(Player.InScene("Class 1"));

            Organs();
            Assert.False(Player.Active("ProductButton1"));
            Assert.Equal("Brain", Device.Find("ProductButton0").transform.Find("Quad/ProductName").GetComponent<TMP_Text>().text);
            LoadProduct("ProductButton0", "brain");
        }

        [Fact]
        public void TheShowroomStepsThroughOrgansAndSystemsThenGoesToTheMinigame()
        {
            // Serverless single player reaches the Showroom after a confirmation, which Yes
            // accepts.
            Player.ServerlessLogin();
            Player.Press("SinglePlayerButton");
            Player.Press("Yes");
            Assert.True(Player.InScene("Showroom"));

            // Heart then Lungs replaces the shown organ: the info panel describes the lungs and
            // the heart clone is no longer active, so one organ model is shown at a time.
            Player.Press("HeartButton");
            Player.Press("LungsButton");
            Assert.Equal("Lungs", Player.Text("InfoTitle"));
            Assert.Equal("Take in oxygen and give off carbon dioxide.", Player.Text("InfoDescription"));
            Assert.False(Player.Active("OrganHeart(Clone)"));
            // Looking at the model fills ModelInfo with its name; looking at nothing hides the
            // panel.
            Device.Look("OrganLungs(Clone)");
            Assert.Equal("Lungs", Player.Text("ModelInfo"));
            Device.Look(null);
            Assert.False(Player.Active("ModelInfo"));

            // Skeletal is shown first, Previous goes to Nervous, and two Next presses from there
            // pass Skeletal and reach Muscular. The cycle order is therefore Nervous, Skeletal,
            // Muscular.
            Assert.True(Player.Active("SkeletalSystem"));
            Player.Press("PreviousModelButton");
            Assert.True(Player.Active("NervousSystem") && !Player.Active("SkeletalSystem"));
            Player.Press("NextModelButton");
            Player.Press("NextModelButton");
            Player.Press("InfoButton");
            Assert.Equal("MuscularSystem", Player.Text("ItemName"));
            Assert.Equal("Muscles that move the bones and the organs.", Player.Text("ItemDescription"));

            Player.Press("MinigameButton");
            Assert.True(Player.InScene("Minigame"));
        }

        [Fact]
        public void EachBoneScoresOnlyOnItsOwnPlaceAndAllOfThemWin()
        {
            Player.ServerlessLogin();
            Player.Press("MinigameModeButton");
            Player.Press("AcceptButton");
            Assert.True(Player.InScene("Minigame"));
            // The skull's assembled place is recorded before the game starts; after 1.5 s of
            // running it has moved, so starting scatters the bones.
            Vector3 skullPlace = Position("Skull");

            Player.Press("StartBoneGameButton");
            Engine.Run(1.5f);
            Assert.NotEqual(skullPlace, Position("Skull"));
            // A wrong place leaves the score at 0. The right place scores 1, shows the part name
            // and snaps the skull to exactly its recorded position. After that the skull refuses
            // further drags.
            Drag("Skull", "PelvisPlace");
            Assert.Equal("0", Player.Text("PointsText"));
            Drag("Skull", "SkullPlace");
            Assert.Equal("1", Player.Text("PointsText"));
            Assert.Equal("Skull", Player.Text("PartName"));
            Assert.Equal(skullPlace, Position("Skull"));
            Assert.StartsWith("Skull cannot", Device.Drag("Skull", "PelvisPlace"));

            // The winner plate appears only with the fourth bone: skull, ribcage, spine and
            // finally pelvis.
            Drag("Ribcage", "RibcagePlace");
            Drag("Spine", "SpinePlace");
            Assert.False(Player.Active("WinnerPlate"));
            Drag("Pelvis", "PelvisPlace");
            Assert.True(Player.Active("WinnerPlate"));
            // The timer stops at the win: one more second leaves its text unchanged. The value
            // exceeds 1.5 because the game ran 1.5 s before the drags. InvariantCulture makes the
            // decimal point parse the same on any machine locale.
            string time = Player.Text("TimerText");
            Engine.Run(1f);
            Assert.Equal(time, Player.Text("TimerText"));
            Assert.True(float.Parse(time, System.Globalization.CultureInfo.InvariantCulture) > 1.5f);
        }

        [Fact]
        public void TheBrainScattersAndComesBackUntilTheFreeUsesAreSpent()
        {
            Player.Boot();
            Player.TeacherLogin();
            Player.ThroughMainPage("AnatomiLabButton", "AnatomiLab");
            Vector3 lobe = Position("FrontalLobe"), cerebellum = Position("Cerebellum");

            // Each of three rounds scatters both parts exactly 0.5 units from their start (to
            // three decimals) within 2 s, and reset returns the lobe within 2.5 s. No notice has
            // appeared after three rounds.
            for (int i = 0; i < 3; i++)
            {
                Player.Press("ScatterButton");
                Engine.Run(2f);
                Assert.Equal(0.5f, Vector3.Distance(lobe, Position("FrontalLobe")), 3);
                Assert.Equal(0.5f, Vector3.Distance(cerebellum, Position("Cerebellum")), 3);
                Player.Press("ResetButton");
                Engine.Run(2.5f);
                Assert.Equal(lobe, Position("FrontalLobe"));
            }
            Assert.Null(Player.Notice);
            // The fourth scatter is refused with the scatter limit notice, and the lobe stays in
            // its assembled place.
            Player.Press("ScatterButton");
            Engine.Run(2f);
            Assert.Equal("Cannot perform activity: scatter. Limit reached.", Player.Notice);
            Assert.Equal(lobe, Position("FrontalLobe"));
        }

        [Fact]
        public void ThePatientRoomSpawnsAnAddressableByIndexOnce()
        {
            Player.ServerlessLogin();
            Player.ThroughMainPage("PatientRoomButton", "PatientRoom");

            Player.Press("SpawnBrainButton");
            Assert.True(Player.Until(() => Player.Active("OrganBrain(Clone)")));
            // A second press, checked three frames later, adds no second brain: SceneContent has
            // one child, and its OrganObject names Brain.
            Player.Press("SpawnBrainButton");
            Player.Frames(3);
            Transform content = Device.Find("SceneContent").transform;
            Assert.Equal(1, content.childCount);
            Assert.Equal("Brain", content.GetChild(0).GetComponent<OrganObject>().OrganName);
        }

        [Fact]
        public void TheEnvironmentKitPlacesItsModelOnceTheRunningLoadIsDone()
        {
            Player.Boot();
            Player.TeacherLogin();
            Player.Press("SceneDesignerModeButton");
            Player.Press("AcceptButton");
            Assert.True(Player.InScene("CustomSceneDesigner"));
            Assert.True(Player.Until(() => Player.Active("MarketBtn_Desk")));
            // Another model's load runs past the kit's placement.
            ProductAPIManager.instance.isLoadingModel = true;
            // The kit waits 2.5 s while the flag stays set. Once the flag clears, the desk loads,
            // and no ProductBase clone is left active.
            Engine.Run(2.5f);
            ProductAPIManager.instance.isLoadingModel = false;
            Assert.True(Player.Until(() => Player.Active("desk") && !ProductAPIManager.instance.isLoadingModel));
            Assert.False(Player.Active("ProductBase(Clone)"));
        }

        [Fact]
        public void AnObjectWithoutAPhotonViewIsDestroyedHere()
        {
            Player.ServerlessLogin();
            // A bare GameObject carries no PhotonView. One frame lets the component start before
            // OnDestroyObject is called, and after the next frame Unity's overloaded == reports
            // the destroyed object as null.
            GameObject note = new GameObject("Note");
            DestroyIslemi destroyer = note.AddComponent<DestroyIslemi>();
            Player.Frames(1);
            destroyer.OnDestroyObject();
            Player.Frames(1);
            Assert.True(note == null);
        }

        [Fact]
        public void AServerlessModelReplacedInARoomIsRemovedForEveryone()
        {
            Player.TeacherInClass();
            // A serverless build's teacher in a room.
            GlobalVariables.instance.isServerless = true;
            Player.Press("CatalogueButton");
            Player.Press("HeartModelButton");
            // The heart's view ID is taken before replacement; pressing Lungs removes the heart
            // locally and sends exactly one Destroy with that ID to Others.
            int heart = Player.View("Heart(Clone)").ViewID;
            Player.Press("LungsModelButton");
            Assert.True(Player.Active("Lungs(Clone)") && !Player.Active("Heart(Clone)"));
            Assert.True(Player.WasSentExactly($"Destroy({heart}) to Others"));
        }

        [Fact]
        public void AServerlessModelFollowsTheMastersMoves()
        {
            Player.StudentInClass();
            // After the master instantiates the heart, RPC_SearchModel with index 0 makes the
            // student parent the clone under ProductSpawner. RPC_SyncTransform from the master
            // then sets the clone's position directly.
            PhotonStandIn.Instantiate("teacher", "Serverless/Organs/Heart", Vector3.zero, Quaternion.identity);
            PhotonStandIn.Rpc("teacher", Player.View("ProductCatalogue"), "RPC_SearchModel", 0);
            Player.Frames(2);
            Assert.Same(Device.Find("ProductSpawner").transform, Device.Find("Heart(Clone)").transform.parent);
            PhotonStandIn.Rpc("teacher", Player.View("ProductCatalogue"), "RPC_SyncTransform", new Vector3(1, 2, 3), Quaternion.identity);
            Assert.Equal(new Vector3(1, 2, 3), Position("Heart(Clone)"));
        }
    }
}
