/*
 * Loads an asset bundle embedded in the assembly, points three of its materials at a game shader
 * fetched through Addressables, adds one display string through a hook on language loading, and,
 * once the body catalog is ready, builds a new skin for the Bandit2Body model. Start must run
 * first: it sets the shared instance used for logging and fills the static bundle that both the
 * shader swap and the skin build read. While the skin is built, a temporary hook suppresses
 * SkinDef.Awake. Each field assignment runs through TryCatchThrow, so a failure reaches the final
 * catch tagged with the field's label and is logged instead of propagating.
 */
using BepInEx;
using RoR2;
using System;
using MonoMod.RuntimeDetour.HookGen;
using UnityEngine;
using System.Reflection;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using RoR2.ContentManagement;
using System.Linq;
using UnityEngine.AddressableAssets;
using System.IO;
using UnityEngine.Rendering;

namespace SpugMod
{
    [BepInPlugin("com.LorlaTix.SpugMod", "SpugMod", "1.0.0")]
    public class SpugModPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Start; until then InstanceLogger yields null because of the null-conditional
        /// access.
        /// </summary>
        internal static SpugModPlugin Instance { get; private set; }
        internal static BepInEx.Logging.ManualLogSource InstanceLogger => Instance?.Logger;

        /// <summary>
        /// Loaded once in Start and read later by the shader swap and the skin build, so it must be
        /// loaded before either runs.
        /// </summary>
        private static AssetBundle assetBundle;
        /// <summary>
        /// Collects every bundle material whose shader was swapped to the game shader.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();
        private void Start()
        {
            Instance = this;
            
            // The resource name must match the assembly's manifest resource name exactly, or
            // GetManifestResourceStream returns null.
            using (Stream assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SpugMod.lorlatixspugmod"))
                assetBundle = AssetBundle.LoadFromStream(assetStream);

            // BodyCatalogInit needs body prefabs and skin arrays, so it is deferred until the
            // catalog reports itself available.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            // Tell the game to load our strings when they're ready to be loaded
            HookEndpointManager.Add
            (
                typeof(Language).GetMethod("LoadStrings"),
                new Action<Action<Language>, Language>(LanguageLoadStrings)
            );

            // Runs after the bundle is loaded, because the materials are read from it.
            ReplaceShaders();
        }
        private static void ReplaceShaders()
        {   
            LoadMaterialsWithReplacedShader
            (
                "RoR2/Base/Shaders/HGStandard.shader",
                "Assets/wendell/dog/Spugger.mat",
                "Assets/wendell/dog/Shootgun.mat",
                "Assets/wendell/dog/Creature blaster.mat"
            ); 
        }

        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the Addressables load finishes, so the shader is
            // ready before any material is changed.
            Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

            foreach (string materialPath in materialPaths)
            {
                // These paths match the materials referenced in the skin's renderer infos.
                Material material = assetBundle.LoadAsset<Material>(materialPath);

                // Change the shader of the material
                material.shader = shader;

                // Add the materials with the replaced shader into the list
                materialsWithRoRShader.Add(material);
            }
        }

        /// <summary>
        /// Hook wrapper: the original LoadStrings runs first, then the skin's name token is set, so
        /// the entry is added after the language's own strings load.
        /// </summary>
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            orig(self);
            self.SetStringByToken("LORLATIX_SKIN_DOGGAR_NAME", "spug");
        }

        /// <summary>
        /// Carries a field label as its message and the real failure as the inner exception,
        /// letting the skin builder's catch report which field broke.
        /// </summary>
        class FieldException : Exception
        {
            public FieldException(string message, Exception innerException) : base(message, innerException)
            {

            }
        }

        /// <summary>
        /// Replacement body for SkinDef.Awake that never calls orig, so the original Awake does not
        /// run while this hook is attached.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {
        }

        private static void BodyCatalogInit()
        {
            // Awake is a private instance method, hence NonPublic with Instance flags.
            MethodInfo skinDefAwakeMethodInfo = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);

            // BepInEx doesn't allow creation of Unity components in an assembly that doesn't contain "UnityEngine" in it's name (as of writing this)
            // The reason this works is because "SkinDef.Awake" creates a "ContentPack" if it is null, and this just skips it
            HookEndpointManager.Add(skinDefAwakeMethodInfo, new Action<Action<SkinDef>, SkinDef>(Nothing));

            // Runs while the hook is attached, so the SkinDef created inside skips its original
            // Awake.
            AddBandit2BodyDoggarSkin();

            // Detaches the hook so SkinDefs created later run Awake normally.
            HookEndpointManager.Remove(skinDefAwakeMethodInfo, new Action<Action<SkinDef>, SkinDef>(Nothing));
        }

        /// <summary>
        /// Runs the action and wraps any exception in a FieldException labelled with message; a
        /// null action does nothing.
        /// </summary>
        static void TryCatchThrow(string message, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception innerException)
            {
                throw new FieldException(message, innerException);
            }
        }

        private static void AddBandit2BodyDoggarSkin()
        {
            // Used both for the prefab lookup and in every log message.
            string characterBody = "Bandit2Body";
            string skinName = "doggar";
            try
            {

                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(characterBody);

                // Unity's overloaded bool check treats destroyed objects as missing too; each
                // early return logs a warning and adds no skin.
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{characterBody}\" doesn't exist");
                    return;
                }

                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();

                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{characterBody}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }

                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController skinController = model ? model.GetComponent<ModelSkinController>() : null;

                if (!skinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{characterBody}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }

                // Passing true includes inactive children; the fixed indices used below depend on
                // this traversal order.
                Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);

                // Created while SkinDef.Awake is suppressed.
                SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();

                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\SpugMod\\Icons\\doggarIcon.png"));

                skin.name = skinName;
                skin.nameToken = "LORLATIX_SKIN_DOGGAR_NAME";
                skin.rootObject = model;

                // The new skin builds on the controller's first skin; an empty skins array throws
                // here and is reported as "Base Skins".
                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[]
                {
                    skinController.skins[0] // Default skin
                });

                // FirstOrDefault gives null when no unlockable has the name "Spugnar", leaving
                // unlockableDef null rather than failing.
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "Spugnar"));
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
                // Pairs renderers 2, 4, 7 and 1 with bundle materials; an index past the end of
                // renderers throws here and is reported under this label.
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                            
                    new CharacterModel.RendererInfo()
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/wendell/dog/Spugger.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[2]
                    },
                    new CharacterModel.RendererInfo()
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/wendell/dog/Shootgun.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[4]
                    },
                    new CharacterModel.RendererInfo()
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/wendell/dog/Creature blaster.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[7]
                    },
                    new CharacterModel.RendererInfo()
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/wendell/dog/Spugger.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[1]
                    },


                });
                // Entries with a null mesh cover renderers 0, 3 and 6, while 1, 2, 4 and 7 get
                // meshes from the bundle.
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement()
                    {
                        mesh = null,
                        renderer = renderers[0]
                    },
                    new SkinDef.MeshReplacement()
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\SpugMod\\Meshes\\wendell.mesh"),
                        renderer = renderers[1]
                    },
                    new SkinDef.MeshReplacement() 
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\SpugMod\\Meshes\\wendell.mesh"),
                        renderer = renderers[2]
                    },
                    new SkinDef.MeshReplacement()
                    {
                        mesh = null,
                        renderer = renderers[3]
                    },
                    new SkinDef.MeshReplacement()
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\SpugMod\\Meshes\\BanditShotgunMesh.mesh"),
                        renderer = renderers[4]
                    },
                    new SkinDef.MeshReplacement()
                    {
                        mesh = null,
                        renderer = renderers[6] 
                    },
                    new SkinDef.MeshReplacement()
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\SpugMod\\Meshes\\BanditPistolMesh.mesh"),
                        renderer = renderers[7]
                    }

                });
                // Empty arrays rather than null are assigned for the unused replacement lists.
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());
                // Array.Resize copies into a new, longer array, e.g. 4 skins become 5 and the new
                // skin lands at index 4; the new array then replaces the controller's skins field
                // through ref.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;

                // This is apparently required, as the game uses cached array instead of grabbing it from "ModelSkinController" every time
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
            }
            catch (FieldException exception)
            {
                // Field failures log the label first, then the inner exception that carries the
                // real cause.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{characterBody}\"");
                InstanceLogger.LogWarning("Field causing issue: " + exception.Message);
                InstanceLogger.LogError(exception.InnerException);
            }
            catch (Exception exception)
            {
                // Catches failures raised outside TryCatchThrow, such as the model lookup, the
                // array resize or the catalog index write.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{characterBody}\"");
                InstanceLogger.LogError(exception);
            }
        }
    }
}
