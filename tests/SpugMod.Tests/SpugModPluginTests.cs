using System;
using System.IO;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace SpugMod.Tests
{
    // One class: its tests share the catalog and the console, so they run one at a time
    public class SpugModPluginTests
    {
        private readonly Shader hgStandard = new Shader();
        private readonly StringWriter console = new StringWriter();

        public SpugModPluginTests()
        {
            Addressables.assets["RoR2/Base/Shaders/HGStandard.shader"] = hgStandard;
            // Default makes the catalog unavailable again and drops callbacks that a test queued
            // but never saw run, as when LoadingStringsNamesTheSkinSpug adds the plugin without
            // filling the catalog.
            BodyCatalog.availability = default;
            Console.SetOut(console);
        }

        // The host's part: BepInEx loads the plugin, the game fills its catalog with a body whose model has a default skin
        private static ModelSkinController Load(string bodyName = "Bandit2Body", bool modelLocator = true, bool skinController = true, int renderers = 8)
        {
            GameObject body = new GameObject(bodyName);
            GameObject model = new GameObject("mdlBandit2");
            if (modelLocator)
            {
                body.AddComponent<ModelLocator>().modelTransform = model.transform;
            }
            // With no controller this stays null, which Object's implicit bool reads as false, so
            // no default skin is made.
            ModelSkinController controller = skinController ? model.AddComponent<ModelSkinController>() : null;
            if (controller)
            {
                controller.skins = new[] { ScriptableObject.CreateInstance<SkinDef>() };
            }
            for (int index = 0; index < renderers; index++)
            {
                // Each renderer sits directly under the model, so GetComponentsInChildren gives
                // them at indexes 0 to renderers - 1 in creation order.
                new GameObject("renderer").AddComponent<Renderer>().gameObject.transform.SetParent(model.transform);
            }
            new GameObject("BepInEx_Manager").AddComponent<SpugModPlugin>();
            BodyCatalog.SetBodyPrefabs(new[] { body });
            return controller;
        }

        [Fact]
        public void LoadingGivesTheMaterialsTheGamesShader()
        {
            CharacterModel.RendererInfo[] infos = Load().skins[1].rendererInfos;

            Assert.Equal(new[] { "Spugger", "Shootgun", "Creature blaster", "Spugger" }, infos.Select(info => info.defaultMaterial.name));
            // Each material must use the very shader the constructor registered, not one of its
            // own.
            Assert.All(infos, info => Assert.Same(hgStandard, info.defaultMaterial.shader));
        }

        [Fact]
        public void LoadingStringsNamesTheSkinSpug()
        {
            new GameObject("BepInEx_Manager").AddComponent<SpugModPlugin>();
            Language language = new Language();

            language.LoadStrings();

            Assert.Equal("spug", language.GetString("LORLATIX_SKIN_DOGGAR_NAME"));
        }

        [Fact]
        public void FillingTheCatalogAddsDoggarToBandit2Body()
        {
            ModelSkinController controller = Load();

            Renderer[] renderers = controller.gameObject.GetComponentsInChildren<Renderer>(true);
            // The catalog's entry and the controller must be the same array, so the added skin
            // shows in both.
            Assert.Same(controller.skins, BodyCatalog.skins[0]);
            SkinDef skin = controller.skins[1];
            Assert.Equal(new object[] { "doggar", "LORLATIX_SKIN_DOGGAR_NAME", "doggarIcon" }, new object[] { skin.name, skin.nameToken, skin.icon.name });
            Assert.Same(controller.skins[0], Assert.Single(skin.baseSkins));
            Assert.Equal(new[] { 2, 4, 7, 1 }, skin.rendererInfos.Select(info => Array.IndexOf(renderers, info.renderer)));
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 6, 7 }, skin.meshReplacements.Select(replacement => Array.IndexOf(renderers, replacement.renderer)));
            // Read pairwise with the line above: renderers 0, 3 and 6 get a null mesh, and
            // renderer 5 gets no replacement.
            Assert.Equal(new[] { null, "wendell", "wendell", null, "BanditShotgunMesh", null, "BanditPistolMesh" }, skin.meshReplacements.Select(replacement => replacement.mesh?.name));
        }

        [Theory]
        [InlineData("Bandit1Body", true, true, 8, "Failed to add \"doggar\" skin because \"Bandit2Body\" doesn't exist")]
        [InlineData("Bandit2Body", false, true, 8, "because it doesn't have \"ModelLocator\" component")]
        [InlineData("Bandit2Body", true, false, 8, "because it doesn't have \"ModelSkinController\" component")]
        [InlineData("Bandit2Body", true, true, 3, "[Warning:SpugMod] Field causing issue: Renderer Infos")]
        public void FailingToAddTheSkinWarnsAndLeavesTheSkins(string bodyName, bool modelLocator, bool skinController, int renderers, string warning)
        {
            ModelSkinController controller = Load(bodyName, modelLocator, skinController, renderers);

            Assert.Contains(warning, console.ToString());
            // Without a ModelLocator or a controller the catalog gives the body an empty skin
            // list. Otherwise it must still hold only the default skin, even for Bandit1Body,
            // which is catalogued under the other name.
            Assert.Equal(modelLocator && skinController ? 1 : 0, BodyCatalog.skins[0].Length);
            // A null controller passes by the implicit bool, and an existing one must keep its
            // single default skin.
            Assert.True(!controller || controller.skins.Length == 1);
        }
    }
}
