/*
 * Builds the product catalogue and the anatomy scenes from code, drawing names and descriptions
 * from the shared organs table. ClassProducts sets up a networked ProductAPIManager with category
 * and product buttons for the server catalogue, plus one button per organ for the serverless
 * catalogue. ProductPrefabs registers the factories these scenes load by name: ProductBase, and
 * for each organ a networked serverless model and an Organ model that carries its info. Showroom,
 * Minigame, PatientRoom and AnatomiLab each build one scene around a manager and then call
 * ActivateRoots. Part builds the small, scaled pieces with a renderer and collider, and BodyGame
 * builds each half of the minigame.
 */
using System.Collections.Generic;
using Microsoft.MixedReality.Toolkit.UI;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityStandIn;

namespace Start
{
    // The product catalogue of the class scene, the organ showroom, the bone and organ game, the
    // patient room and the anatomy lab.
    public static partial class Scenes
    {
        /// <summary>
        /// Each row is { name, description }. The name forms prefab keys and button names such as
        /// OrganHeart, Serverless/Organs/Heart and HeartButton; the description only reaches
        /// OrganObject.Description. Adding a row adds a button and prefabs in every scene that
        /// loops over the table.
        /// </summary>
        static readonly string[][] organs =
        {
            new[] { "Heart", "Pumps blood through the body in four chambers." },
            new[] { "Lungs", "Take in oxygen and give off carbon dioxide." },
            new[] { "Brain", "Controls thought, movement and the senses." }
        };

        // A product manager whose models everyone sees, spawned at its ProductSpawner.
        static ProductAPIManager ProductManager(string name)
        {
            GameObject root = Root(name);
            ProductAPIManager products = root.AddComponent<ProductAPIManager>();
            products.view = root.AddComponent<PhotonView>();
            products.productBase = Resources.Load<GameObject>("ProductBase");
            // InstanceContainer is filled through Set with the ProductSpawner child made here.
            Set(products, "InstanceContainer", Child(root.transform, "ProductSpawner"));
            return products;
        }

        // The catalogue: categories and products from the server, a product's model for everyone.
        static void ClassProducts()
        {
            ProductAPIManager products = ProductManager("ProductCatalogue");
            GameObject catalogue = products.gameObject;
            Transform panel = (products.categoryPanel = Child(catalogue.transform, "CategoryPanel")).transform;
            products.categoryPanelServerless = Child(catalogue.transform, "CategoryPanelServerless", false);
            products.backgroundImage = Child(panel, "Background").transform;
            // Each pass adds one category button, created active, and one product button, created
            // inactive, through CatalogueButton's flag. Both lists keep loop order, so
            // categoryButtons[i] and productButtons[i] come from the same pass.
            for (int i = 0; i < 4; i++)
            {
                GameObject category = CatalogueButton(panel, "CategoryButton" + i, true);
                ProductCategoryButton button = category.AddComponent<ProductCategoryButton>();
                // This path exists because CatalogueButton makes IconAndText with a TextMeshPro
                // child under it; renaming either breaks this Find and the GetComponent on its
                // result.
                button.tmp = category.transform.Find("IconAndText/TextMeshPro").GetComponent<TextMeshPro>();
                category.GetComponent<Interactable>().OnClick.AddListener(button.OnPressed);
                products.categoryButtons.Add(category);

                GameObject product = CatalogueButton(panel, "ProductButton" + i, false);
                Child<TextMeshPro>(Child(product.transform, "Quad").transform, "ProductName");
                // The product buttons take persistent listeners: first the product press, then the
                // activity limit for productManager.
                product.GetComponent<Interactable>().OnClick.AddPersistentListener(product.AddComponent<ProductCategoryButton>().OnProductPressed);
                ActivityPerformer limit = product.AddComponent<ActivityPerformer>();
                limit.activityName = ActivityLimitManager.ActivityName.productManager;
                product.GetComponent<Interactable>().OnClick.AddPersistentListener(limit.PerformActivity);
                products.productButtons.Add(product);
            }
            // The destroy handler lives on a DestroyIslemi added to the catalogue root, and the
            // manager keeps the button's GameObject.
            products.destroyButton = Clickable(panel, "DestroyButton", catalogue.AddComponent<DestroyIslemi>().OnDestroyProduct).gameObject;
            // A serverless build's catalogue: the organs, each networked in a room.
            Clickable(catalogue.transform, "CatalogueButton", products.OnOpenCategoryPanel);
            products.serverlessModels = new List<GameObject>();
            for (int i = 0; i < organs.Length; i++)
            {
                // index copies i because a for loop shares one variable; capturing i itself would
                // make every button pass organs.Length, which is 3, when clicked.
                int index = i;
                // This path matches the keys ProductPrefabs registers, so serverlessModels[index]
                // is the model of organs[index].
                products.serverlessModels.Add(Resources.Load<GameObject>("Serverless/Organs/" + organs[i][0]));
                Clickable(products.categoryPanelServerless.transform, organs[i][0] + "ModelButton", () => products.ServerlessLoadModel(index));
            }
        }

        static GameObject CatalogueButton(Transform parent, string name, bool active)
        {
            // The button is made with no click handler; callers add their own listeners to its
            // Interactable.
            GameObject button = Clickable(parent, name).gameObject;
            button.SetActive(active);
            button.AddComponent<PressableButtonHoloLens2>();
            button.AddComponent<ProductAPIAndroidButton>();
            // This nesting is what ClassProducts later finds through the path
            // IconAndText/TextMeshPro.
            Child<TextMeshPro>(Child(button.transform, "IconAndText").transform, "TextMeshPro");
            return button;
        }

        static void ProductPrefabs()
        {
            Engine.Prefabs["ProductBase"] = () =>
            {
                var item = new GameObject("ProductBase");
                item.AddComponent<PhotonView>();
                item.AddComponent<ObjectManipulator>();
                item.AddComponent<HideOnFocusExit>();
                Child(item.transform, "GLTF");
                // The URL and ModelName texts sit under a Quad, which sits under ModelInfo.
                Transform quad = Child(Child(item.transform, "ModelInfo", false).transform, "Quad").transform;
                Child<TextMeshPro>(quad, "URL");
                Child<TextMeshPro>(quad, "ModelName");
                return item;
            };
            foreach (string[] organ in organs)
            {
                // Both lambdas read o, so each organ's factories keep that organ's row.
                string[] o = organ;
                // The serverless key gives a networked, grabbable model; the Organ key gives a
                // model that carries the organ's name and description instead.
                Engine.Prefabs["Serverless/Organs/" + o[0]] = () =>
                {
                    GameObject item = Part(null, o[0], Vector3.zero);
                    item.AddComponent<PhotonView>();
                    item.AddComponent<ObjectManipulator>();
                    return item;
                };
                Engine.Prefabs["Organ" + o[0]] = () =>
                {
                    GameObject item = Part(null, "Organ" + o[0], Vector3.zero);
                    OrganObject info = item.AddComponent<OrganObject>();
                    info.OrganName = o[0];
                    info.Description = o[1];
                    item.AddComponent<HideOnFocusExit>();
                    // The ModelInfo label shows only the name, while the description stays on
                    // OrganObject.
                    Child<TextMeshPro>(item.transform, "ModelInfo", false).text = o[0];
                    return item;
                };
            }
        }

        /// <summary>
        /// The position is local, so pieces placed by BodyGame and AnatomiLab sit relative to their
        /// parent; every piece gets a scale of 0.2, a MeshRenderer and a BoxCollider.
        /// </summary>
        static GameObject Part(Transform parent, string name, Vector3 position)
        {
            GameObject part = Child(parent, name);
            part.transform.localPosition = position;
            part.transform.localScale = Vector3.one * 0.2f;
            part.AddComponent<MeshRenderer>();
            part.AddComponent<BoxCollider>();
            return part;
        }

        // Organs to step through with their info, the body systems, and the way to the minigame.
        static void Showroom()
        {
            Camera();
            ShowroomManager showroom = Root("ShowroomManager").AddComponent<ShowroomManager>();
            GameObject room = Root("Showroom");
            showroom.organSpawner = Child(room.transform, "OrganSpawner").transform;
            // There is one slot per organ row, loaded from the Organ prefabs in table order, so
            // button i spawns organs[i].
            showroom.organObjects = new GameObject[organs.Length];
            for (int i = 0; i < organs.Length; i++)
            {
                int index = i;
                showroom.organObjects[i] = Resources.Load<GameObject>("Organ" + organs[i][0]);
                Clickable(room.transform, organs[i][0] + "Button", () => showroom.InstantiateOrganByIndex(index));
            }
            showroom.InformationCanvasGroup = Child<CanvasGroup>(room.transform, "InformationPanel");
            showroom.InfoTitle = Child<TextMeshPro>(showroom.InformationCanvasGroup.transform, "InfoTitle");
            showroom.InfoDescription = Child<TextMeshPro>(showroom.InformationCanvasGroup.transform, "InfoDescription");

            showroom.organShowroom = Child(room.transform, "OrganShowroom");
            ViewButtonControl views = showroom.organShowroom.AddComponent<ViewButtonControl>();
            // A single info panel and its two texts are handed to every system's ShowItemInfo, so
            // all three systems write into the same panel.
            GameObject infoPanel = Child(room.transform, "ItemInfoPanel", false);
            TextMeshPro infoName = Child<TextMeshPro>(infoPanel.transform, "ItemName");
            TextMeshPro infoText = Child<TextMeshPro>(infoPanel.transform, "ItemDescription");
            // Each row is { model name, description }; the models fill views.Models in table
            // order, which is the array the Next and Previous buttons are bound through.
            string[][] systems =
            {
                new[] { "SkeletalSystem", "206 bones that carry and protect the body." },
                new[] { "MuscularSystem", "Muscles that move the bones and the organs." },
                new[] { "NervousSystem", "The brain, the spinal cord and the nerves." }
            };
            // The three models are made inactive under organShowroom, and each gets one
            // InfoButton.
            views.Models = new GameObject[systems.Length];
            for (int i = 0; i < systems.Length; i++)
            {
                GameObject model = views.Models[i] = Child(showroom.organShowroom.transform, systems[i][0], false);
                ShowItemInfo item = Child<ShowItemInfo>(model.transform, "InfoButton");
                item.itemName = systems[i][0];
                item.itemDescription = systems[i][1];
                item.buttonText = Child<TextMeshPro>(item.transform, "ButtonText");
                item.itemNameText = infoName;
                item.itemDescriptionText = infoText;
                item.itemInfoPanel = infoPanel;
                item.gameObject.AddComponent<Interactable>().OnClick.AddListener(item.OnShowInfo);
            }
            // Closing only hides the shared panel; its texts keep the last item shown.
            Clickable(infoPanel.transform, "CloseInfoButton", () => infoPanel.SetActive(false));
            Clickable(room.transform, "NextModelButton", views.NextModel);
            Clickable(room.transform, "PreviousModelButton", views.PreviousModel);
            Clickable(room.transform, "ToggleOrgansButton", showroom.ToggleOrgans);
            Clickable(room.transform, "MinigameButton", showroom.LoadMiniGame);
            Clickable(room.transform, "BackButton", showroom.LoadGameManager);
            ActivateRoots();
        }

        // The bone game and the organ game: scattered parts go back onto their places.
        static void Minigame()
        {
            Camera();
            BoneGameManager game = Root("BoneGameManager").AddComponent<BoneGameManager>();
            Transform board = game.transform;
            game.partName = Child<TextMeshPro>(board, "PartName");
            game.partDescription = Child<TextMeshPro>(board, "PartDescription");
            game.pointsTitle = Child<TextMeshPro>(board, "PointsTitle");
            game.pointsText = Child<TextMeshPro>(board, "PointsText");
            game.timerTitle = Child<TextMeshPro>(board, "TimerTitle");
            game.timerText = Child<TextMeshPro>(board, "TimerText");
            game.winnerPlate = Child(board, "WinnerPlate", false);
            Child<TextMeshPro>(game.winnerPlate.transform, "WinnerText").text = "You won!";

            // The halves stand apart: bones at (0, 1, 2) and organs at (6, 1, 2), 6 m apart along
            // x. Each call fills the manager's own part and trigger lists and sets its trigger
            // parent through out.
            ObjectFormRestarter bones = BodyGame("BoneGame", new Vector3(0f, 1f, 2f), new[] { BoneType.Skull, BoneType.Ribcage, BoneType.Spine, BoneType.Pelvis },
                game.boneParts, game.boneTriggers, out game.boneTriggerParent);
            ObjectFormRestarter organGame = BodyGame("OrganGame", new Vector3(6f, 1f, 2f), new[] { BoneType.Heart, BoneType.Lungs, BoneType.Liver, BoneType.Stomach },
                game.organParts, game.organTriggers, out game.organTriggerParent);

            GameObject menu = Root("GameMenu");
            // Each start button chooses the game (false for bones, true for organs), starts it,
            // then scatters only that half's parts.
            Clickable(menu.transform, "StartBoneGameButton", () => { game.SwapGames(false); game.StartGame(); bones.ScatterObjects(); });
            Clickable(menu.transform, "StartOrganGameButton", () => { game.SwapGames(true); game.StartGame(); organGame.ScatterObjects(); });
            // A reset restores the manager and puts both halves' parts back, whichever game was
            // played.
            Clickable(menu.transform, "ResetGameButton", () => { game.ResetGame(); bones.ResetTransform(); organGame.ResetTransform(); });
            Clickable(menu.transform, "ShowroomButton", game.ReturnShowroom);
            Clickable(menu.transform, "PatientRoomButton", game.ReturnPatientRoom);
            Clickable(menu.transform, "ExitGameButton", game.LoadGameManager);
            ActivateRoots();
        }

        // The parts stand on their places, 0.35 m apart; each place takes the part of its type. The
        // parts' layer 9 meets neither itself nor the default layer, so the places are on layer 2.
        static ObjectFormRestarter BodyGame(string name, Vector3 position, BoneType[] types, List<GameBodyPart> parts, List<BoneTrigger> triggers, out GameObject triggerParent)
        {
            GameObject root = Root(name);
            root.transform.position = position;
            GameObject partsParent = Child(root.transform, name + "Parts");
            triggerParent = Child(root.transform, name + "Places", false);
            // Each BodyGame call makes its own pair of materials, shared by all of that half's
            // parts.
            var opaque = new Material((Shader)null) { name = "Opaque" };
            var translucent = new Material((Shader)null) { name = "Translucent" };
            for (int i = 0; i < types.Length; i++)
            {
                // A part and its place share one local position, e.g. the third type (i = 2) sits
                // at y 0.7 among both the parts and the places, so every part starts on its own
                // place.
                var place = new Vector3(0f, 0.35f * i, 0f);
                GameObject go = Part(partsParent.transform, types[i].ToString(), place);
                go.tag = "BodyPart";
                go.layer = 9;
                GameBodyPart part = go.AddComponent<GameBodyPart>();
                part.rb = go.AddComponent<Rigidbody>();
                part.om = go.AddComponent<ObjectManipulator>();
                part.boneType = types[i];
                part.partName = types[i].ToString();
                // E.g. BoneType.Skull gives "The skull.".
                part.description = "The " + types[i].ToString().ToLowerInvariant() + ".";
                part.opaque = opaque;
                part.translucent = translucent;
                parts.Add(part);

                // The place is named after its type, e.g. SkullPlace, and the BoxCollider that
                // Part added becomes its trigger.
                GameObject slot = Part(triggerParent.transform, types[i] + "Place", place);
                slot.GetComponent<BoxCollider>().isTrigger = true;
                slot.layer = 2;
                slot.AddComponent<AudioSource>();
                Child(slot.transform, "Outline");
                BoneTrigger trigger = slot.AddComponent<BoneTrigger>();
                trigger.boneType = types[i];
                // This is the MeshRenderer that Part added to the place.
                trigger.meshRenderer = slot.GetComponent<MeshRenderer>();
                triggers.Add(trigger);
            }
            ObjectFormRestarter restarter = root.AddComponent<ObjectFormRestarter>();
            // The restarter is given the parts holder, not the root, so the places stay out of
            // what it holds.
            Set(restarter, "parent", partsParent);
            return restarter;
        }

        // Models spawned by index from Addressables, and the way to the minigame.
        static void PatientRoom()
        {
            Camera();
            GameObject room = Root("PatientRoom");
            AddressableSpawner spawner = room.AddComponent<AddressableSpawner>();
            spawner.pw = room.AddComponent<PhotonView>();
            spawner.sceneContent = Child(room.transform, "SceneContent").transform;
            foreach (string[] organ in organs)
            {
                // The index is read from the count before the add, so it equals this entry's
                // position in spawnReferences (0, 1, 2 for three organs); the lambda captures this
                // local.
                int index = spawner.spawnReferences.Count;
                spawner.spawnReferences.Add(new AddressableSpawner.SpawnReference
                {
                    spawnObject = new AssetReferenceGameObject("Organ" + organ[0]),
                    parent = spawner.sceneContent,
                    index = index
                });
                Clickable(room.transform, "Spawn" + organ[0] + "Button", () => spawner.SpawnReferenceAtIndex(index));
            }
            // The minigame button calls LoadGame on a LoadSceneSinglePlayer added to the room.
            Clickable(room.transform, "MinigameButton", room.AddComponent<LoadSceneSinglePlayer>().LoadGame);
            ActivateRoots();
        }

        // A brain whose lobes scatter and come back together.
        static void AnatomiLab()
        {
            Camera();
            GameObject brain = Root("Brain");
            brain.transform.position = new Vector3(0f, 1.2f, 1.5f);
            // Here the restarter's parent is the brain itself, unlike BodyGame, which hands over a
            // separate parts holder.
            ObjectFormRestarter restarter = brain.AddComponent<ObjectFormRestarter>();
            Set(restarter, "parent", brain);
            restarter.brainCollider = brain.AddComponent<BoxCollider>();
            string[] lobes = { "FrontalLobe", "ParietalLobe", "TemporalLobe", "OccipitalLobe", "Cerebellum" };
            restarter.scatterParts = new Transform[lobes.Length];
            for (int i = 0; i < lobes.Length; i++)
                restarter.scatterParts[i] = Part(brain.transform, lobes[i], new Vector3(0.1f * i, 0f, 0f)).transform;
            GameObject menu = Root("LabMenu");
            Interactable scatter = Clickable(menu.transform, "ScatterButton", restarter.ScatterBrain);
            ActivityPerformer limit = scatter.gameObject.AddComponent<ActivityPerformer>();
            limit.activityName = ActivityLimitManager.ActivityName.scatter;
            // Beside ScatterBrain, the scatter button reports the scatter activity, as the product
            // buttons do for productManager.
            scatter.OnClick.AddListener(limit.PerformActivity);
            Clickable(menu.transform, "ResetButton", restarter.ResetTransform);
            ActivateRoots();
        }
    }
}
