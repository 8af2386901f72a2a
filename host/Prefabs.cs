// The start's prefabs: what each Resources path the scripts load must hold (components, tags, layers,
// colliders, children), built from plain cubes with blank art.
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class GameHost
{
    /// <summary>
    /// Each name becomes its own entry under GameState.charactersPath in RegisterPrefabs: a
    /// 0.1-unit cube model with no collider.
    /// </summary>
    static readonly string[] costumeNames = { "Eye-Ninja", "Eye-Glasses", "Eye-Scubadiving", "Eye-Stereo", "Eye-Deal", "Eye-HeartGlasses", "Eye-Pirate", "Eye-Glasses02", "Hat-IceCream", "Hat-Cap", "Hat-Hardhat", "Hat-Cowboy", "Hat-Cop", "Hat-Box", "Hat-Axe", "Hat-Elvis", "Hat-Pilot", "Dec-Mustache", "Dec-Bowtie", "Dec-Tie" };

    // An inactive root, so no script wakes before the prefab is registered.
    static GameObject Root(string _name, string _tag = "Untagged")
    {
        GameObject go = new GameObject(_name);
        go.SetActive(false);
        go.tag = _tag;
        return go;
    }

    // A cube child of the given size and centre with a renderer and a box collider.
    static GameObject Part(GameObject _parent, string _name, Vector3 _center, Vector3 _size, string _layer = "Default", string _tag = "Untagged", bool _trigger = false, bool _collider = true)
    {
        GameObject go = new GameObject(_name);
        // worldPositionStays is false, so the position and scale set next are relative to the
        // parent.
        go.transform.SetParent(_parent.transform, false);
        go.transform.localPosition = _center;
        // The cube mesh is one unit on each side, so the scale is the part's size: (1, 0.1, 1)
        // gives a 1 by 0.1 by 1 slab.
        go.transform.localScale = _size;
        // The layer names must be the ones the scene's masks read, such as "Floor" for
        // TrackManager.floorLayer and "TransparentFX" for the menu and map taps.
        go.layer = LayerMask.NameToLayer(_layer);
        go.tag = _tag;
        go.AddComponent<MeshFilter>().sharedMesh = Mesh.CreateCube();
        go.AddComponent<MeshRenderer>();
        if (_collider)
        {
            // The box collider fits the unit mesh and scales with the transform, so it always
            // matches the visible part.
            go.AddComponent<BoxCollider>().isTrigger = _trigger;
        }
        return go;
    }

    static void Register(string _path, GameObject _prefab)
    {
        // Fill runs on the prefab before Register, so the entry is complete by the time it is
        // added under its path.
        Placeholders.Fill(_prefab);
        Resources.Register(_path, _prefab);
    }

    // Walls give back most of the ball's speed; the floor keeps the default friction.
    static readonly PhysicMaterial wallMaterial = new PhysicMaterial("Wall") { bounciness = 0.9f };

    // A one-unit tile of floor with a low wall (a cap) on each side; caps where two tiles meet are removed.
    static GameObject Tile(string _name, float _slope = 0f)
    {
        GameObject root = Root(_name, "Track");
        // Centre -0.05 and height 0.1 put the floor between -0.1 and 0, so the tile's top surface
        // is at y = 0.
        GameObject floor = Part(root, "Floor", new Vector3(0, -0.05f, 0), new Vector3(1, 0.1f, 1), "Floor");
        // Only the floor tilts about x; the caps stay level. For example, the Ramp passes -10
        // degrees.
        floor.transform.localRotation = Quaternion.Euler(_slope, 0, 0);
        // Each cap is 0.04 thick and 0.2 tall (y 0 to 0.2) on an edge at plus or minus 0.5, on the
        // "Wall" layer with the "Cap" tag.
        foreach (GameObject cap in new[] {
            Part(root, "CapN", new Vector3(0, 0.1f, 0.5f), new Vector3(1, 0.2f, 0.04f), "Wall", "Cap"),
            Part(root, "CapS", new Vector3(0, 0.1f, -0.5f), new Vector3(1, 0.2f, 0.04f), "Wall", "Cap"),
            Part(root, "CapE", new Vector3(0.5f, 0.1f, 0), new Vector3(0.04f, 0.2f, 1), "Wall", "Cap"),
            Part(root, "CapW", new Vector3(-0.5f, 0.1f, 0), new Vector3(0.04f, 0.2f, 1), "Wall", "Cap") })
        {
            // Every cap of every tile shares this one material.
            cap.GetComponent<BoxCollider>().sharedMaterial = wallMaterial;
        }
        return root;
    }

    // An obstacle: a root with its script and a trigger (or solid) box on the root, tagged as the ball reads it.
    static GameObject Obstacle(string _name, string _tag, Type _script, bool _trigger = true, float _size = 0.3f)
    {
        GameObject root = Root(_name, _tag);
        BoxCollider box = root.AddComponent<BoxCollider>();
        box.isTrigger = _trigger;
        // The box's centre is half its size up, so its bottom lies on the root's origin: size 0.3
        // gives centre 0.15 and a box from 0 to 0.3.
        box.center = new Vector3(0, _size / 2f, 0);
        box.size = new Vector3(_size, _size, _size);
        // The mesh fills the box, so the editor sets the piece down with its bottom on the surface.
        Mesh mesh = Mesh.CreateCube();
        // The unit cube's corners (plus or minus 0.5) are scaled by the size and shifted by the
        // box's centre, so the mesh covers the collider exactly. The root's own scale stays 1, so
        // the collider is not scaled a second time.
        mesh.vertices = Array.ConvertAll(mesh.vertices, v => v * _size + box.center);
        // The bounds are recomputed from the moved vertices, otherwise they would still describe
        // the unit cube.
        mesh.RecalculateBounds();
        root.AddComponent<MeshFilter>().sharedMesh = mesh;
        root.AddComponent<MeshRenderer>();
        // Start, Teleport, Spikes and the fallback obstacle pass no script; Teleport adds its
        // script itself.
        if (_script != null)
        {
            root.AddComponent(_script);
        }
        return root;
    }

    public static void RegisterPrefabs()
    {
        // Each piece of a fresh BuildingPieces list is registered at the folder for its type
        // (prefabsPiecesPath indexed by the type) plus its name.
        foreach (BuildingPieces.BuildingPiece piece in new BuildingPieces().pieces)
        {
            Register(GameState.prefabsPiecesPath[(int)piece.type] + piece.name, Piece(piece));
        }

        GameObject slot = Root("TrackSlot");
        slot.AddComponent<RectTransform>();
        TrackSlotScript slotScript = slot.AddComponent<TrackSlotScript>();
        // Each of the four buttons gets its own click script, and the lines below give each one a
        // parentSlot link back to the slot script.
        slotScript.playButton = Child(slot, "PlayButton", typeof(Button), typeof(PlayButton));
        slotScript.editButton = Child(slot, "EditButton", typeof(Button), typeof(EditButton));
        slotScript.deleteButton = Child(slot, "DeleteButton", typeof(Button), typeof(DeleteButton));
        slotScript.shareButton = Child(slot, "ShareButton", typeof(Button), typeof(ShareLevelButton));
        slotScript.playButton.GetComponent<PlayButton>().parentSlot = slotScript;
        slotScript.editButton.GetComponent<EditButton>().parentSlot = slotScript;
        slotScript.deleteButton.GetComponent<DeleteButton>().parentSlot = slotScript;
        slotScript.shareButton.GetComponent<ShareLevelButton>().parentSlot = slotScript;
        Register(GameState.prefabsPath + "TrackSlot", slot);

        GameObject pieceButton = Root("TrackPieceButton");
        pieceButton.AddComponent<RectTransform>();
        pieceButton.AddComponent<TrackPieceButton>();
        Register(GameState.prefabsPath + "TrackPieceButton", pieceButton);

        foreach (string name in new[] { "MapHole", "MapChest" })
        {
            GameObject mapSlot = Root(name);
            // On TransparentFX, the layer that UIMap's levelsLayerMask tests, so a tap's raycast
            // can hit the slot's box.
            mapSlot.layer = LayerMask.NameToLayer("TransparentFX");
            mapSlot.AddComponent<BoxCollider>().size = new Vector3(1, 0.5f, 1);
            // isChest is true only for the MapChest entry.
            mapSlot.AddComponent<MapLevel>().isChest = name == "MapChest";
            Register(GameState.prefabsPath + name, mapSlot);
        }
        // Part returns the child cube, so .transform.parent.gameObject gets back the root, which
        // is what gets registered. The same pattern is used for the floor plane and the costumes.
        Register(GameState.prefabsPath + "MapDot", Part(Root("MapDot"), "Dot", Vector3.zero, Vector3.one * 0.2f, _collider: false).transform.parent.gameObject);

        for (int i = 1; i <= 3; i++)
        {
            GameObject chest = Root("Chest0" + i);
            Part(chest, "Box", new Vector3(0, 0.25f, 0), new Vector3(1, 0.5f, 0.7f), _collider: false);
            // The chest's hinge is the lid part, above the 0.5-tall box.
            chest.AddComponent<Chest>().hinge = Part(chest, "Lid", new Vector3(0, 0.55f, 0), new Vector3(1, 0.1f, 0.7f), _collider: false);
            Register(GameState.prefabsPath + "Chest0" + i, chest);
        }

        GameObject line = Root("LeaderboardLine");
        line.AddComponent<RectTransform>();
        line.AddComponent<LeaderboardLine>();
        Register(GameState.prefabsPath + "LeaderboardLine", line);

        // Centre -0.15 and height 0.1 place the plane between -0.2 and -0.1, just below the tiles'
        // tops at 0. It is on the Floor layer and tagged OutOfBounds.
        GameObject floorPlane = Part(Root("FloorPlane"), "Plane", new Vector3(0, -0.15f, 0), new Vector3(1, 0.1f, 1), "Floor", "OutOfBounds").transform.parent.gameObject;
        // The colour handler goes on both the plane child and the root.
        floorPlane.transform.GetChild(0).gameObject.AddComponent<VDColorHandler>();
        floorPlane.AddComponent<VDColorHandler>();
        Register(GameState.prefabsPath + "FloorPlane", floorPlane);
        foreach (string name in new[] { "FloorChalk01", "FloorPaw01" })
        {
            GameObject mark = Root(name);
            mark.AddComponent<MeshFilter>().sharedMesh = Mesh.CreateCube();
            mark.AddComponent<MeshRenderer>();
            Register(GameState.prefabsPath + name, mark);
        }

        // The Bunny entry and the scene's own ball are both built by BallPrefab.
        Register(GameState.charactersPath + "Bunny", BallPrefab());
        foreach (string name in costumeNames)
        {
            Register(GameState.charactersPath + name, Part(Root(name), "Model", Vector3.zero, Vector3.one * 0.1f, _collider: false).transform.parent.gameObject);
        }
    }

    /// <summary>
    /// A UI child: it gets a RectTransform first, then the given components in order, so Button
    /// comes before the script that uses it.
    /// </summary>
    static GameObject Child(GameObject _parent, string _name, params Type[] _components)
    {
        GameObject go = new GameObject(_name);
        go.transform.SetParent(_parent.transform, false);
        go.AddComponent<RectTransform>();
        foreach (Type type in _components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    // The ball: the player's bunny, a small sphere on a rigidbody.
    public static GameObject BallPrefab()
    {
        GameObject ball = Root("Bunny", "Ball");
        // Heavy enough that a full pull (an impulse of 100) rolls about eight tiles; it slides
        // (rotation frozen), so half the floor's friction and the drag slow it.
        Rigidbody rb = ball.AddComponent<Rigidbody>();
        rb.mass = 10f;
        rb.drag = 0.5f;
        SphereCollider sphere = ball.AddComponent<SphereCollider>();
        sphere.radius = 0.1f;
        sphere.sharedMaterial = new PhysicMaterial("Ball") { dynamicFriction = 0f, staticFriction = 0f, bounciness = 0.5f };
        // The 0.2 cube matches the sphere collider's 0.1 radius. It has no collider of its own, so
        // only the sphere touches the world.
        GameObject body = Part(ball, "Body", Vector3.zero, Vector3.one * 0.2f, _collider: false);
        Ball script = ball.AddComponent<Ball>();
        // The same body object fills every body reference of the script.
        script.rb = rb;
        script.body = body;
        script.animalBody = body;
        script.bodyParts = new[] { body };
        script.alphaParts = new[] { body };
        return ball;
    }

    // An empty child at _z along the root's forward, turned _yaw about the vertical: a point that a script reads.
    static GameObject Marker(GameObject _parent, string _name, float _z, float _yaw)
    {
        GameObject go = new GameObject(_name);
        go.transform.SetParent(_parent.transform, false);
        // The marker is raised 0.1, at the height of the cap middles.
        go.transform.localPosition = new Vector3(0, 0.1f, _z);
        go.transform.localRotation = Quaternion.Euler(0, _yaw, 0);
        return go;
    }

    static GameObject Piece(BuildingPieces.BuildingPiece _piece)
    {
        switch (_piece.name)
        {
            case "Hole":
                GameObject hole = Tile("Hole");
                // Cup's size of 0.25 makes its trigger fill the tile's centre from the floor up to
                // 0.25.
                GameObject cup = Obstacle("Cup", "Untagged", typeof(Finish), true, 0.25f);
                // Root left the cup inactive; it is switched on here so it wakes with the hole
                // that it is parented to.
                cup.SetActive(true);
                cup.transform.SetParent(hole.transform, false);
                return hole;
            case "Ramp":
                return Tile("Ramp", -10f);
            case "Pipe":
                // A tile whose tube (a trigger across its middle) sends the ball out of the far opening.
                GameObject pipe = Tile("Pipe");
                BoxCollider tube = pipe.AddComponent<BoxCollider>();
                tube.isTrigger = true;
                tube.center = new Vector3(0, 0.15f, 0);
                // The tube is 1 wide across x and 0.6 deep along z, from the floor up to 0.3.
                tube.size = new Vector3(1, 0.3f, 0.6f);
                // EndN at z +0.5 faces +z and EndS at z -0.5 is turned 180 degrees, so each end
                // marker faces out of its own opening.
                pipe.AddComponent<Pipe>().ends = new[] { Marker(pipe, "EndN", 0.5f, 0f), Marker(pipe, "EndS", -0.5f, 180f) };
                return pipe;
            case "MovingPlatform":
                GameObject platform = Tile("MovingPlatform");
                // The platform carries both MoveScript and MovingPlatform.
                platform.AddComponent<MoveScript>();
                platform.AddComponent<MovingPlatform>();
                return platform;
            case "Start":
                return Obstacle("Start", "Start", null, true, 0.2f);
            case "Coin":
                return Obstacle("Coin", "Coin", typeof(Coin));
            case "Teleport":
                GameObject teleport = Obstacle("Teleport", "Teleport", null);
                teleport.AddComponent<LineRenderer>();
                teleport.AddComponent<Teleport>().line = teleport.GetComponent<LineRenderer>();
                return teleport;
            case "Fan":
                // Size 1 makes the trigger cover the whole tile, from 0 to 1 high.
                GameObject fan = Obstacle("Fan", "Fan", typeof(WindForce), true, 1f);
                fan.GetComponent<WindForce>().force = 60f;
                // The base marker sits on the back edge (z -0.5) of the one-unit box, at its floor
                // height.
                fan.GetComponent<WindForce>().forceBase = Marker(fan, "Base", -0.5f, 0f);
                return fan;
            case "Magnet":
                GameObject magnet = Obstacle("Magnet", "Magnet", typeof(MagnetForce), true, 1f);
                magnet.GetComponent<MagnetForce>().force = 60f;
                magnet.GetComponent<MagnetForce>().forceBase = Marker(magnet, "Base", -0.5f, 0f);
                return magnet;
            case "Spring":
                return Obstacle("Spring", "Spring", typeof(Spring));
            case "Spinner":
                // The spinner does not go through Obstacle: its root has no collider, and only the
                // arm (0.8 long, tagged Spin) collides as it turns.
                GameObject spinner = Root("Spinner", "Spin");
                spinner.AddComponent<RotateScript>().rotateY = true;
                spinner.GetComponent<RotateScript>().rotationSpeed = 0.5f;
                Part(spinner, "Arm", new Vector3(0, 0.1f, 0), new Vector3(0.8f, 0.1f, 0.1f), "Default", "Spin");
                return spinner;
            case "SpeedPad":
                GameObject pad = Obstacle("SpeedPad", "Untagged", typeof(VelocityOverride));
                pad.GetComponent<VelocityOverride>().power = 5f;
                return pad;
            case "Bomb":
                return Obstacle("Bomb", "Bomb", typeof(Bomb));
            case "BoostPickup":
                return Obstacle("BoostPickup", "Boost", typeof(BoostPickup));
            case "CardboardBox":
                // The box is solid (not a trigger), and its rigidbody lets the ball push it.
                GameObject box = Obstacle("CardboardBox", "CardboardBox", typeof(CardboardBox), false);
                box.AddComponent<Rigidbody>();
                return box;
            case "WoodenBox":
                // The trigger reaches past the solid crate, so the ball breaks it before it meets it; the solid
                // sits at the root's origin, where Reset puts it back.
                GameObject crate = Obstacle("WoodenBox", "Crate", typeof(WoodenBox), true, 0.7f);
                // The scale is 0.3 and the local centre is 0.5, so in the crate's space the solid
                // spans 0 to 0.3 in height and plus or minus 0.15 across. The 0.7 trigger spans 0
                // to 0.7 and plus or minus 0.35 across.
                GameObject solid = Part(crate, "Solid", Vector3.zero, Vector3.one * 0.3f);
                solid.GetComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
                crate.GetComponent<WoodenBox>().solid = solid;
                return crate;
            case "Ice":
            case "IceSquare":
                // A light block floating clear of the floor, with no gravity and thick drag: the ball shoves it
                // as it shatters it and carries on, and it stays put.
                GameObject ice = Obstacle(_piece.name, "Ice", typeof(Ice), false);
                // Raising the centre by 0.01 (0.15 to 0.16) leaves the block's bottom 0.01 above
                // the floor.
                ice.GetComponent<BoxCollider>().center += new Vector3(0, 0.01f, 0);
                ice.GetComponent<Ice>().iceCollider = ice;
                // The visible block matches the 0.3 box, centred at 0.15; it has no collider, so
                // the root's box is the only one.
                ice.GetComponent<Ice>().iceBlocks = new[] { Part(ice, "Block", new Vector3(0, 0.15f, 0), Vector3.one * 0.3f, _collider: false) };
                Rigidbody iceBody = ice.AddComponent<Rigidbody>();
                iceBody.useGravity = false;
                iceBody.drag = 1000f;
                return ice;
            case "Spikes":
                return Obstacle("Spikes", "Spike", null);
        }
        // Track-type pieces with no case above become plain tiles. Any other piece becomes an
        // untagged solid 0.4 block with no script.
        if (_piece.type == pieceType.Track)
        {
            return Tile(_piece.name);
        }
        return Obstacle(_piece.name, "Untagged", null, false, 0.4f);
    }
}
