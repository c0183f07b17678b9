// The host's part: the game holds its shader and builds Bandit2Body, BepInEx loads SpugMod,
// the game fills its body catalog and loads its strings; then each skin of Bandit2Body is printed
using System;
using RoR2;
using SpugMod;
using UnityEngine;
using UnityEngine.AddressableAssets;

// Builds a small scene, loads the plugin into it and prints every skin the catalog then holds for
// Bandit2Body. The shader goes into Addressables first, under its key. The body's ModelLocator
// points at a model whose ModelSkinController holds one default skin with no renderer infos or
// mesh replacements. Each skin prints its name, its string from Language, its icon or "none", then
// one line for each renderer info and each mesh replacement.
Addressables.assets["RoR2/Base/Shaders/HGStandard.shader"] = new Shader { name = "HGStandard" };

GameObject body = new GameObject("Bandit2Body");
GameObject model = new GameObject("mdlBandit2");
body.AddComponent<ModelLocator>().modelTransform = model.transform;
SkinDef defaultSkin = ScriptableObject.CreateInstance<SkinDef>();
defaultSkin.name = "skinBandit2Default";
defaultSkin.nameToken = "BANDIT2_DEFAULT_SKIN_NAME";
defaultSkin.rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
defaultSkin.meshReplacements = Array.Empty<SkinDef.MeshReplacement>();
model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };
// Eight renderers, renderer0 to renderer7, are parented in this order, and GetComponentsInChildren
// on the model gives them back in the same order.
for (int index = 0; index < 8; index++)
{
    GameObject child = new GameObject("renderer" + index);
    child.AddComponent<Renderer>();
    child.transform.SetParent(model.transform);
}

new GameObject("BepInEx_Manager").AddComponent<SpugModPlugin>();
BodyCatalog.SetBodyPrefabs(new[] { body });
Language language = new Language();
language.LoadStrings();

// FindBodyIndex gives the body's place in the array passed to SetBodyPrefabs, here 0, which picks
// its skin list.
foreach (SkinDef skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)])
{
    Console.WriteLine($"skin {skin.name}: \"{language.GetString(skin.nameToken)}\", icon {skin.icon?.name ?? "none"}");
    foreach (CharacterModel.RendererInfo info in skin.rendererInfos)
    {
        Console.WriteLine($"  {info.renderer.name}: material {info.defaultMaterial.name}, shader {info.defaultMaterial.shader.name}");
    }
    foreach (SkinDef.MeshReplacement replacement in skin.meshReplacements)
    {
        Console.WriteLine($"  {replacement.renderer.name}: mesh {replacement.mesh?.name ?? "hidden"}");
    }
}
