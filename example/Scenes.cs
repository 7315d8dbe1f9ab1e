/*
 * Registers the three scenes and builds the Game scene the way its scene file would. Game builds,
 * in order, the road grid, the navigation, pools, touch and spawn objects, the car with its
 * camera, the canvas (BuildCanvas in Scenes.UI.cs), the pools' prefabs, city characters, the
 * highway, the mission objects and the MissionsController, and then wakes them all together. Start
 * boots the game: it sets up the sound bundles, loads the zero scene, runs a frame, boots, and
 * settles on the first scene. Settle is also used by the example's load command. All builders
 * share SceneKit's list of root objects, which fills while a scene is built and is emptied by
 * Wake.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OBTAVEL;
using OBTAVEL.AssetBundles;
using OBTAVEL.SceneManagement;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Example.SceneKit;

namespace Example
{
	/// <summary>
	/// The scenes of the build, in the order OBTAVEL.Scenes implies (InitScene is build index 0,
	/// then MainMenu, then Game), each built as its scene file would be.
	/// </summary>
	public static partial class Scenes
	{
		public static void Register()
		{
			// InitScene builds no objects.
			Host.RegisterScene("InitScene", () => { });
			Host.RegisterScene("MainMenu", MainMenu);
			Host.RegisterScene("Game", Game);
		}

		/// <summary>
		/// Starts the game as a device does: the build's first scene (InitScene) loads, the engine
		/// calls the start-up methods, and the splash leads to the scene asked for (MainMenu for
		/// InitScene), with the placeholder sounds loaded on the way.
		/// </summary>
		public static void Start(string scene)
		{
			// Runs before Host.Boot, as UsePlaceholderSounds requires.
			UsePlaceholderSounds();
			// When the zero scene itself is asked for, the configured first scene is kept; any
			// other scene replaces it, so the splash leads there.
			if (scene != SceneLoaderBase.zero_scene)
				OBTAVELSettings.settings.first_scene_name = scene;
			// The zero scene is loaded and run for one frame before the boot. Settle then waits on
			// first_scene, which is read after the name above has been set.
			SceneManager.LoadScene(SceneLoaderBase.zero_scene);
			Host.Frame();
			Host.Boot();
			Settle(SceneLoaderBase.first_scene);
		}

		/// <summary>
		/// Runs frames until the scene is up and the transition to it has ended (20 s at most).
		/// </summary>
		public static void Settle(string scene)
		{
			// 600 frames is the 20 s cap. The loop ends early on quit, or once no load is running
			// and the active scene has the expected name. If the cap is reached, it returns
			// without any message.
			for (int i = 0; i < 600 && !Host.QuitRequested && (SceneLoaderBase.IsLoadingLevel() || SceneManager.GetActiveScene().name != scene); i++)
				Host.Frame();
		}

		/// <summary>
		/// Points the framework's bundle settings at the placeholder sound bundles in the example's
		/// data folder, or in CITY_DRIVER_BUNDLES (a folder or an http(s) address serving it):
		/// "English.locale" and "Russian.locale" hold the voice lines, "Englishnonlanguage.locale"
		/// the rest. The framework's debug log shows each load (a file, a download or the cache).
		/// Call before the engine boots.
		/// </summary>
		public static void UsePlaceholderSounds()
		{
			// The default is a "data" folder beside the program.
			string folder = Environment.GetEnvironmentVariable("CITY_DRIVER_BUNDLES") ?? Path.Combine(AppContext.BaseDirectory, "data");
			var data = ScriptableObject.CreateInstance<OBTAVEL.Linker.AssetBundlesSettingsData>();
			data.debug_mode = true;
			// The first bundle is localized, giving one file per language; the second is shared by
			// all languages.
			data.bundles = new[]
			{
				new ManagedBundle(new PathInfo(folder, ".locale")) { localized = true },
				new ManagedBundle(new PathInfo(folder, "nonlanguage.locale"))
			};
			// The settings are registered under the resource name "AssetBundlesSettings".
			Host.RegisterResource("AssetBundlesSettings", data);
			// The two available languages match the two localized voice bundles and the menu's two
			// language toggles.
			OBTAVELSettings.settings.available_languages = new[] { Languages.Language.English, Languages.Language.Russian };
		}

		/// <summary>
		/// The streets crossing the avenues (rows of the grid), and the avenues' columns.
		/// </summary>
		static readonly int[] Streets = { 1, 8, 15, 22, 29, 36 };
		/// <summary>
		/// Avenue is grid column 3 and EastAvenue is column 9.
		/// </summary>
		const int Avenue = 3, EastAvenue = 9;

		static Vector3 RoadPosition(int x, int y)
		{
			// Each tile is 12 units wide: x grows east, and y grows south along negative z. Row 1
			// lies at z = 0. For example, (3, 20) gives (24, 0, -228).
			return new Vector3(12 * (x - 1), 0, -12 * (y - 1));
		}

		static void Game()
		{
			// The roads come first, because the navigation, car, walkers and houses below all look
			// tiles up by their (x, y) keys.
			var roads = BuildRoads();
			var nav = Obj("NavigationController", null, typeof(NavigationController)).GetComponent<NavigationController>();
			// Tile (1, 1) is both the westmost and the northmost tile: it is the closed highway
			// tile at the top left.
			nav.mostWRoad = nav.mostNRoad = roads[(1, 1)];
			// Inactive takes this root out of Wake's list, so the model stays asleep.
			Host.SetField(nav, "parkingCarModel", Inactive(Obj("ParkingCarModel", null)));

			var pools = Obj("PoolManager", null, typeof(PoolManager)).GetComponent<PoolManager>();
			Obj("AudioHandler", null, typeof(Game.AudioHandler));
			Obj("TouchController", null, typeof(TouchController));
			var spawn = Obj("SpawnController", null, typeof(SpawnController)).GetComponent<SpawnController>();

			// The car, the camera's anchor and the camera.
			var car = Obj("Car", null, RoadPosition(Avenue, 20), typeof(CarController), typeof(Collider), typeof(Animator)).GetComponent<CarController>();
			// The car has a trigger collider with a radius of 1.5.
			With(car.GetComponent<Collider>(), c => { c.isTrigger = true; c.radius = 1.5f; });
			// The car's animator has a single looping Drive state.
			car.animator = With(car.GetComponent<Animator>(), a => a.runtimeAnimatorController = new RuntimeAnimatorController().AddState("Drive", 1, true));
			car.currentRoad = roads[(Avenue, 20)];
			var target = Obj("CameraTarget", null, typeof(CameraTarget)).GetComponent<CameraTarget>();
			target.carTransform = car.transform;
			target.carController = car;
			Host.SetField(car, "cameraTarget", target);
			Host.SetField(car, "policeSirenLight", Inactive(Obj("PoliceSirenLight", car.transform)));
			// Fill comes after the explicit fields, so it only fills what is still empty.
			Fill(car);
			var cameraObj = Obj("Main Camera", null, typeof(Camera), typeof(AudioListener), typeof(CameraController));
			cameraObj.tag = "MainCamera";
			// The camera follows the same CameraTarget that the car holds.
			Host.SetField(cameraObj.GetComponent<CameraController>(), "cameraTarget", target);
			var camera = cameraObj.GetComponent<Camera>();

			var coins = Obj("CoinsManager", null, typeof(CoinsManager)).GetComponent<CoinsManager>();
			// The coins manager and the car must exist first, because BuildCanvas wires both into
			// the canvas.
			var ui = BuildCanvas(car, coins, out CarPanel taxiPanel, out CarPanel policePanel, out CarPanel firePanel, out Operator op, out SkeletonGraphic operatorCutscene, out Transform pickedItems);
			// The pools are built after the canvas, because the UI pools are parented under its
			// PickedItems object.
			BuildPools(pools, pickedItems);

			// City characters on the avenue's pavements.
			var characters = Obj("CharactersController", null, typeof(CharactersController)).GetComponent<CharactersController>();
			var people = Obj("Characters", null).transform;
			Host.SetField(characters, "charactersContainer", people);
			var skeleton = Skeleton(new[] { "Man", "Woman", "Son" }, ("walk_1_main", 1), ("walk_2_main", 1), ("walkWithBag", 1), ("walkWithSuitCase", 1),
				("Idle", 2), ("talk", 2), ("standIdleNeutral", 2), ("standIdle", 2), ("reads_standing_newspaper", 2), ("sitIdle2", 2));
			// Each walker is (column, row, side of the road). (3, 5) is the avenue's gas station
			// tile and (6, 15) is a street tile between the avenues; every key exists in roads.
			var walkers = new[] { (Avenue, 5, Direction.E), (Avenue, 12, Direction.W), (Avenue, 26, Direction.E), (EastAvenue, 18, Direction.W), (6, 15, Direction.S) };
			foreach (var (x, y, side) in walkers)
			{
				var walker = CityCharacter<WalkingCityCharacter>("Walker", people, RoadPosition(x, y), skeleton);
				With(walker.gameObject.AddComponent<Walk>(), w => { w.movingSpeed = 1.5f; w.startRoad = roads[(x, y)]; w.positionOnRoad = side; });
			}
			// The stander is 4 units east of tile (3, 10) and turns toward the scene's camera.
			var stander = CityCharacter<StandingCityCharacter>("Stander", people, RoadPosition(Avenue, 10) + new Vector3(4, 0, 0), skeleton);
			Host.SetField(stander.gameObject.AddComponent<LookAtCamera>(), "_cameraToLook", camera);
			// The sitter is 4 units south of street tile (5, 8).
			CityCharacter<SittingCityCharacter>("Sitter", people, RoadPosition(5, 8) + new Vector3(0, 0, -4), skeleton);

			// The highway beside the city: the car drives north from its start past the passenger
			// stops, with traffic on the next lane and the police raid points along it.
			var highway = Obj("Highway", null, new Vector3(-60, 0, 0), typeof(HighwayController)).GetComponent<HighwayController>();
			Host.SetField(highway, "highwayStartPoint", Obj("HighwayStartPoint", highway.transform).transform);
			var zones = new List<PassengerSeatZone>();
			var raids = new List<Transform>();
			for (int i = 1; i <= 3; i++)
			{
				// Obj sets the world position after parenting, so these are world positions. The
				// seat zones lie at x = -60 and z = 60, 120 and 180, north of the grid, whose rows
				// run from z = 0 southward. Each passenger spot is 4 units east of its zone.
				var zone = Obj("PassengerSeatZone" + i, highway.transform, new Vector3(-60, 0, 60 * i), typeof(Collider), typeof(PassengerSeatZone));
				With(zone.GetComponent<Collider>(), c => { c.isTrigger = true; c.radius = 3; });
				zone.GetComponent<PassengerSeatZone>().passengerSpot = Obj("PassengerSpot", zone.transform, new Vector3(-56, 0, 60 * i)).transform;
				zones.Add(zone.GetComponent<PassengerSeatZone>());
			}
			// The raid points lie at z = 80, 160, 240 and 320 on the highway. One more is in the
			// city at (3, 18).
			for (int i = 1; i <= 4; i++)
				raids.Add(Obj("PoliceRaidPoint" + i, highway.transform, new Vector3(-60, 0, 80 * i)).transform);
			raids.Add(Obj("PoliceRaidPointCity", highway.transform, RoadPosition(Avenue, 18)).transform);
			Host.SetField(highway, "passengerZones", zones);
			Host.SetField(highway, "policeRaidPoints", raids);
			var traffic = Obj("HighwayTrafic", null, typeof(HighwayTraficControler)).GetComponent<HighwayTraficControler>();
			var cars = new List<RepeatableMove>();
			for (int i = 0; i < 2; i++)
			{
				// Two traffic cars start at z = 0 and z = 150 on lane x = -66 and move between z =
				// 0 and z = 300 at speed 15.
				var move = Obj("TraficCar" + i, traffic.transform, new Vector3(-66, 0, 150 * i), typeof(RepeatableMove)).GetComponent<RepeatableMove>();
				Host.SetField(move, "_startPosition", new Vector3(-66, 0, 0));
				Host.SetField(move, "_endPosition", new Vector3(-66, 0, 300));
				Host.SetField(move, "_movingSpeed", 15f);
				cars.Add(move);
			}
			Host.SetField(traffic, "cars", cars);
			var barriers = new List<Animator>();
			foreach (int y in new[] { 1, 36 })
			{
				// The barriers stand on closed highway tiles (2, 1) and (2, 36). From any state,
				// trigger "open" leads to Open and "close" leads to Closed.
				var barrier = Obj("RailroadBarrier", null, RoadPosition(2, y), typeof(Animator)).GetComponent<Animator>();
				barrier.runtimeAnimatorController = new RuntimeAnimatorController().AddState("Closed", 1, true).AddState("Open", 1, true)
					.AddTransition("Any", "open", "Open").AddTransition("Any", "close", "Closed");
				barriers.Add(barrier);
			}

			// The fire-fight mission's houses and the police mission's criminals and raid.
			var fire = Obj("FireMissionController", null, typeof(FireMissionController)).GetComponent<FireMissionController>();
			var houses = new List<HouseWithFire>();
			foreach (var (x, y) in new[] { (Avenue, 12), (6, 22), (EastAvenue, 18), (Avenue, 31) })
			{
				// Each house stands 7 units east and 7 units north of its road tile, and houseRoad
				// is that tile. Its Fire child starts inactive.
				var house = Obj("HouseWithFire", null, RoadPosition(x, y) + new Vector3(7, 0, 7), typeof(HouseWithFire)).GetComponent<HouseWithFire>();
				house.houseRoad = roads[(x, y)];
				house.fire = Inactive(Obj("Fire", house.transform));
				houses.Add(house);
			}
			Host.SetField(fire, "houses", houses);
			Host.SetField(fire, "hose", Inactive(Obj("Hose", fire.transform)));
			// The criminals' car starts on (9, 1), the east avenue's northern turn tile.
			var criminals = Obj("CriminalsCar", null, RoadPosition(EastAvenue, 1), typeof(CriminalsAutopilot)).GetComponent<CriminalsAutopilot>();
			var police = Obj("PoliceCutsceneController", null, typeof(PoliceCutsceneController)).GetComponent<PoliceCutsceneController>();
			Host.SetField(police, "raidBlocker", Inactive(Obj("RaidBlocker", null)));
			var taxiCutscene = Obj("TaxiCutsceneController", null, typeof(TaxiCutsceneController)).GetComponent<TaxiCutsceneController>();
			Host.SetField(taxiCutscene, "_carController", car);

			// As a prefab, the taxi client never wakes. It shares the city characters' skeleton.
			var taxiClient = Prefab("TaxiCharacter", typeof(SkeletonAnimation), typeof(TaxiCharacter));
			taxiClient.GetComponent<SkeletonAnimation>().skeletonDataAsset = skeleton;
			Host.SetField(taxiClient.GetComponent<TaxiCharacter>(), "animationController", taxiClient.GetComponent<SkeletonAnimation>());

			var missions = Obj("MissionsController", null, typeof(MissionsController)).GetComponent<MissionsController>();
			missions.navigationController = nav;
			missions.charactersController = characters;
			missions.carController = car;
			missions.coinsManager = coins;
			missions.spawnController = spawn;
			missions.uiManager = ui;
			missions.fireMissionController = fire;
			missions.railRoadBarriersAnimators = barriers;
			missions.policeCutsceneController = police;
			missions.operatorCutscene = operatorCutscene;
			// The taxi characters' container is an empty root object.
			missions._taxiCharacterContainer = Obj("TaxiCharacters", null).transform;
			missions._taxiCharacterPrefab = taxiClient;
			missions._operator = op;
			// This is the Roads container, the parent of every tile.
			missions.roadsContainer = roads[(1, 1)].transform.parent;
			missions.taxiDestinationPointer = Inactive(Obj("TaxiDestinationPointer", null));
			missions.fireFightDestinationPointer = Inactive(Obj("FireFightDestinationPointer", null));
			missions.criminalsCar = criminals;
			missions.taxiPanel = taxiPanel;
			missions.policePanel = policePanel;
			missions.fireFightPanel = firePanel;
			// Wakes the roots in the order they were made, from the Roads container to the
			// MissionsController last. Wake also forgets the prefab container, so the next scene's
			// prefabs go under a new one.
			Wake();
		}

		/// <summary>
		/// The avenue x=3 from (3,1) to (3,36) and the east avenue x=9, joined by the streets; the
		/// closed highway tiles west of the avenue's ends, (1,1) (2,1) and (1,36) (2,36), behind
		/// barriers on (3,1) and (3,36). A tile's model name gives its type to Road: Road3
		/// crossroads, Road4 turns, Road0 gas stations, Road1 straight.
		/// </summary>
		static Dictionary<(int, int), Road> BuildRoads()
		{
			var roads = new Dictionary<(int, int), Road>();
			var container = Obj("Roads", null).transform;
			var barrierPrefab = Prefab("Barrier");
			// Makes one tile named after its model and coordinates, for example "Road3 (3,1)",
			// with four side triggers 5 units out. Adding a key twice would replace the dictionary
			// entry.
			void Add(int x, int y, Direction ways, string model)
			{
				var go = Obj(model + " (" + x + "," + y + ")", container, RoadPosition(x, y), typeof(Road));
				var road = go.GetComponent<Road>();
				road.coordinates = new RoadCoordinates(x, y);
				road.allowedDirections = ways;
				road.barrierPrefab = barrierPrefab;
				road.roadDistricts = District(x, y);
				road.northCollider = Trigger("NorthCollider", road, new Vector3(0, 0, 5));
				road.eastCollider = Trigger("EastCollider", road, new Vector3(5, 0, 0));
				road.southCollider = Trigger("SouthCollider", road, new Vector3(0, 0, -5));
				road.westCollider = Trigger("WestCollider", road, new Vector3(-5, 0, 0));
				roads[(x, y)] = road;
			}
			bool IsStreet(int y) { return System.Array.IndexOf(Streets, y) >= 0; }
			for (int y = 1; y <= 36; y++)
			{
				// Every avenue tile leads north except row 1 and south except row 36. So row 1
				// allows only S and row 36 only N before any street direction is added.
				Direction ways = (y > 1 ? Direction.N : 0) | (y < 36 ? Direction.S : 0);
				// Rows 1 and 36 are streets too, so (3, 1) becomes a Road3 tile with S and E.
				Add(Avenue, y, IsStreet(y) ? ways | Direction.E : ways, IsStreet(y) ? "Road3" : y == 5 ? "Road0" : "Road1");
				// The east avenue's end tiles are Road4 turns that also get W, since rows 1 and 36
				// are streets; for example, (9, 1) allows S and W.
				Add(EastAvenue, y, IsStreet(y) ? ways | Direction.W : ways, y == 1 || y == 36 ? "Road4" : IsStreet(y) ? "Road3" : y == 30 ? "Road0" : "Road1");
				// Each of the six streets gets the tiles x = 4 to 8. Together with both avenues
				// and the four highway tiles, that makes 36 + 36 + 30 + 4 = 106 tiles.
				if (IsStreet(y))
					for (int x = Avenue + 1; x < EastAvenue; x++)
						Add(x, y, Direction.E | Direction.W, "Road1");
			}
			foreach (int y in new[] { 1, 36 })
			{
				// The highway tiles allow no direction at all.
				Add(1, y, Direction.None, "Road1");
				Add(2, y, Direction.None, "Road1");
				// The barrier is toggled on the west side of each avenue end tile, which faces the
				// highway tiles.
				roads[(Avenue, y)].ToggleBarrier(Direction.W);
			}
			return roads;
		}

		static GameObject Trigger(string name, Road road, Vector3 offset)
		{
			// The trigger's position is world space: the tile's position plus the offset. The tag
			// is "Road".
			var go = Obj(name, road.transform, road.transform.position + offset, typeof(Collider), typeof(RoadTrigger));
			go.tag = "Road";
			// The car finds its way by the grid, so the tiles' side triggers stay off.
			go.GetComponent<Collider>().enabled = false;
			// Each trigger refers back to its own tile.
			go.GetComponent<RoadTrigger>().roadReference = road;
			return go;
		}

		/// <summary>
		/// Districts by part of the city: the avenue's six blocks from north to south, the east
		/// avenue's three, the streets between them belong to the avenue's block.
		/// </summary>
		static CityDistricts District(int x, int y)
		{
			// Avenue blocks are six rows tall and east-avenue blocks twelve. For example, (3, 20)
			// gives 19 / 6 = 3, Park; (9, 20) gives 19 / 12 = 1, Farm; street tile (6, 15) gives
			// 14 / 6 = 2, BusinessCenter. Mathf.Min keeps the index inside each array.
			int block = (y - 1) / 6;
			if (x >= EastAvenue)
				return new[] { CityDistricts.Beach, CityDistricts.Farm, CityDistricts.Building }[Mathf.Min(2, (y - 1) / 12)];
			return new[] { CityDistricts.OldTown, CityDistricts.Port, CityDistricts.BusinessCenter, CityDistricts.Park, CityDistricts.Industrial, CityDistricts.Cottages }[Mathf.Min(5, block)];
		}

		static T CityCharacter<T>(string name, Transform parent, Vector3 position, SkeletonDataAsset skeleton) where T : CityCharacter
		{
			// The skeleton animation loops. Walkers start on "walk_1_main" and all other
			// characters on "Idle".
			var go = Obj(name, parent, position, typeof(SkeletonAnimation), typeof(Renderer));
			var animation = go.GetComponent<SkeletonAnimation>();
			animation.skeletonDataAsset = skeleton;
			animation.loop = true;
			Host.SetField(animation, "_animationName", typeof(T) == typeof(WalkingCityCharacter) ? "walk_1_main" : "Idle");
			// The character component is added only after its animation is configured.
			var character = go.AddComponent<T>();
			character.animationController = animation;
			return character;
		}

		/// <summary>
		/// Every pooled prefab lives under the prefab container and never wakes. Only the three UI
		/// pools get a parent, pickedItems; the others get null.
		/// </summary>
		static void BuildPools(PoolManager manager, Transform pickedItems)
		{
			void Pool(string name, GameObject prefab, int amount, Transform parent = null)
			{
				manager.pools.Add(new Pool { name = name, prefab = prefab, amount = amount, parent = parent });
			}
			RuntimeAnimatorController PickUp(float length)
			{
				// Idle loops, and PickUp runs for the given length, reached from any state by the
				// "pickUp" trigger.
				return new RuntimeAnimatorController().AddState("Idle", 1, true).AddState("PickUp", length).AddTransition("Any", "pickUp", "PickUp");
			}
			GameObject Pickable(string name, params System.Type[] types)
			{
				// Every pickable has a trigger collider with a radius of 1, put before its other
				// components.
				var go = Prefab(name, types.Prepend(typeof(Collider)).ToArray());
				With(go.GetComponent<Collider>(), c => { c.isTrigger = true; c.radius = 1; });
				return go;
			}

			var coin = Pickable("Coin", typeof(Animator), typeof(Coin));
			coin.GetComponent<Animator>().runtimeAnimatorController = PickUp(0.5f);
			Fill(With(coin.GetComponent<Coin>(), c => c.animatorRef = c.GetComponent<Animator>()));
			Pool("Coins", coin, 30);

			var chest = Pickable("Chest", typeof(Animator), typeof(Chest));
			chest.GetComponent<Animator>().runtimeAnimatorController = PickUp(1.2f);
			Fill(With(chest.GetComponent<Chest>(), c => c.animatorRef = c.GetComponent<Animator>()));
			Pool("Chests", chest, 3);

			var model = Pickable("ObstacleModel");
			Pool("ObstacleModels", model, 5);
			var obstacle = Prefab("Obstacle", typeof(Obstacle)).GetComponent<Obstacle>();
			// The obstacle prefab sits at the origin, so its Left and Right points lie 1.5 units
			// to each side.
			obstacle.leftPositionTransform = Obj("Left", obstacle.transform, new Vector3(-1.5f, 0, 0)).transform;
			obstacle.rightPositionTransform = Obj("Right", obstacle.transform, new Vector3(1.5f, 0, 0)).transform;
			obstacle.destroyParticle = Obj("DestroyParticle", obstacle.transform);
			Obj("Smoke", obstacle.destroyParticle.transform);
			obstacle.obstaclesPoolsNames.Add("ObstacleModels");
			Pool("Obstacle", obstacle.gameObject, 5);

			Pool("WaterBarrel", Pickable("WaterBarrel", typeof(WaterBarrel)), 20);
			Pool("MoneyBag", Pickable("MoneyBag", typeof(MoneyBag)), 10);

			var particle = Prefab("CoinPickUpParticle", typeof(ParticleSystem), typeof(TurnOffParticle));
			var main = particle.GetComponent<ParticleSystem>().main;
			// The pick-up particle lasts 0.5 s.
			main.duration = 0.5f;
			Pool("CoinPickUpParticle", particle, 5);

			var coinUI = Prefab("CoinUI", typeof(RectTransform), typeof(Image), typeof(Button), typeof(CoinUI));
			With(coinUI.GetComponent<CoinUI>(), c => { c.coinImageRef = c.GetComponent<Image>(); c.buttonRef = c.GetComponent<Button>(); c.rectTransform = (RectTransform)c.transform; });
			// The coin UI pool's 20 items are parented under the canvas's PickedItems.
			Pool("CoinsUI", coinUI, 20, pickedItems);
			foreach (var type in new[] { UIPickedItem.ItemType.WaterBarrel, UIPickedItem.ItemType.MoneyBag })
			{
				var item = Prefab(type + "UI", typeof(RectTransform), typeof(Image), typeof(UIPickedItem)).GetComponent<UIPickedItem>();
				item.itemType = type;
				item.rectTransform = (RectTransform)item.transform;
				Pool(type == UIPickedItem.ItemType.WaterBarrel ? "WaterDropUI" : "MoneyBagUI", item.gameObject, 5, pickedItems);
			}
		}
	}
}
