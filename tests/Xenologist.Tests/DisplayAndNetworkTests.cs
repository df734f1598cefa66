/*
 * Checks the survivor outside combat: the lobby display prefab and two pieces of network code. The
 * display tests read the prefab as built, or instantiate it and step once so that
 * DisplayBehaviour's Start runs. They then inspect its light, renderers and materials, three
 * hidden meshes and the copied charge effect. The array tests write through the int-array writers
 * into a NetworkWriter and compare bytes or read them back. The command test calls the elite-buff
 * commands as host and with NetworkServer.active off, restoring it in finally.
 */
using System.Linq;
using R2API;
using RoR2;
using Unity;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

namespace Xenologist.Tests
{
    public class DisplayAndNetworkTests : GameTest
    {
        /// <summary>
        /// Single throws unless exactly one survivor was added, so each test that uses this also
        /// checks that only one is registered.
        /// </summary>
        static GameObject DisplayPrefab => ContentAddition.survivors.Single().displayPrefab;

        /// <summary>
        /// Runs one writer into a fresh NetworkWriter and returns the bytes, so two writers can be
        /// compared byte for byte.
        /// </summary>
        static byte[] Written(System.Action<NetworkWriter, int[]> write, int[] value)
        {
            NetworkWriter writer = new NetworkWriter();
            write(writer, value);
            return writer.ToArray();
        }

        [Fact]
        public void TheLobbyShowsTheDisplayWithItsLightAndDefaultMaterials()
        {
            GameObject display = Object.Instantiate(DisplayPrefab);
            CharacterModel model = display.GetComponentInChildren<CharacterModel>();
            // Cleared so that only DisplayBehaviour's Start can put the defaults back.
            foreach (CharacterModel.RendererInfo info in model.baseRendererInfos)
            {
                info.renderer.material = null;
            }
            // One step runs Start on the instance, which must put the cleared default materials
            // back.
            World.Step(1);

            Light light = display.GetComponentInChildren<Light>();
            Assert.Equal((10f, 50f, LightType.Point), (light.range, light.intensity, light.type));
            Assert.Same(model, model.GetComponent<DisplayBehaviour>().model);
            Assert.Equal(4, model.baseRendererInfos.Length);
            Assert.All(model.baseRendererInfos, info =>
            {
                Assert.Same(model, info.renderer.GetComponentInParent<CharacterModel>());
                Assert.Equal("xeno_d", info.renderer.material.mainTexture.name);
                // Same, not Equal: each renderer holds the default material object itself.
                Assert.Same(info.defaultMaterial, info.renderer.material);
            });
        }

        [Fact]
        public void TheDisplayIsTheBodysModelDressedForTheLobby()
        {
            // The prefab itself, not an instance, so these checks see it as it was built.
            GameObject display = DisplayPrefab;
            Assert.Equal("XenologistDisplay", display.name);
            Assert.Null(display.GetComponentInChildren<AnimationEvents>());
            Assert.Null(display.GetComponentInChildren<HurtBoxGroup>());
            Transform model = display.transform.GetChild(0);
            Assert.Equal(new Vector3(0, 0.1f, 0), model.localPosition);
            Assert.Equal(Quaternion.Euler(0, 10, 0), model.localRotation);
            Assert.True(model.GetComponent<AimAnimator>().enableAimWeight);
            Assert.NotSame(MainPlugin.characterPrefab.GetComponent<ModelLocator>().modelTransform, model);
            Assert.All(model.GetComponent<CharacterModel>().baseRendererInfos, info =>
            {
                Assert.Null(info.defaultMaterial.shaderKeywords);
                Assert.Equal(2f, info.defaultMaterial.GetFloat("_EmPower"));
            });
            // Assert.All alone would pass if none of these existed, so the count below also
            // requires all three, each one inactive.
            string[] hidden = { "BowString", "HuntressScarfMesh", "ArrowDisplay" };
            Assert.All(display.GetComponentsInChildren<Transform>(true).Where(t => hidden.Contains(t.name)), t => Assert.False(t.gameObject.activeSelf));
            Assert.Equal(3, display.GetComponentsInChildren<Transform>(true).Count(t => hidden.Contains(t.name)));

            // The charge effect is the last child added to the display.
            Transform effect = display.transform.GetChild(display.transform.childCount - 1);
            Assert.Equal("ChargeVFX(Clone)", effect.name);
            PostProcessVolume volume = effect.GetComponentInChildren<PostProcessVolume>();
            PostProcessProfile profile = Addressables.LoadAssetAsync<PostProcessProfile>("RoR2/Base/title/PostProcessing/ppLocalElectricWorm.asset").WaitForCompletion();
            // Both are checked because the volume's profile getter makes an instance copy when
            // none was assigned; Same on both shows the loaded asset itself is in place.
            Assert.Same(profile, volume.profile);
            Assert.Same(profile, volume.sharedProfile);
            Light light = effect.GetComponentInChildren<Light>();
            Assert.Null(light.GetComponent<LightIntensityCurve>());
            Assert.Null(light.GetComponent<LightScaleFromParent>());

            ParticleSystem[] particles = effect.GetComponentsInChildren<ParticleSystem>();
            Assert.All(particles, p => Assert.True(p.main.loop));
            // Picks the n-th system with a name, in hierarchy order; two are named Rings, with
            // different durations and scales.
            ParticleSystem Named(string name, int n = 0) => particles.Where(p => p.name == name).ElementAt(n);
            Assert.Equal((1f, 5f, new Vector3(5, 5, 1)), (Named("Rings").main.duration, Named("Rings").emission.rateOverTime.constant, Named("Rings").transform.localScale));
            Assert.Equal((2f, 5f, new Vector3(1, 1, 4)), (Named("Rings", 1).main.duration, Named("Rings", 1).emission.rateOverTime.constant, Named("Rings", 1).transform.localScale));
            Assert.Equal(5f, Named("3DDebris").emission.rateOverTime.constant);
            Assert.All(new[] { "SquareParticles", "FloorDust", "HarshGlow" }, n => Assert.False(Named(n).GetComponent<ParticleSystemRenderer>().enabled));
            ParticleSystem big = Named("SquareParticles, Big");
            Assert.Equal((1f, 15f, 4f, new Vector3(0, 1, 0)), (big.main.duration, big.emission.rateOverTime.constant, big.shape.radius, big.transform.localPosition));
        }

        [Fact]
        public void AWrittenIntArrayIsReadBackWhole()
        {
            byte[] bytes = Written(GeneratedNetworkCode._WriteArrayInt32_None, new[] { 3, -7, 300 });
            Assert.Equal(new[] { 3, -7, 300 }, GeneratedNetworkCode._ReadArrayInt32_None(new NetworkReader(bytes)));
        }

        [Fact]
        public void NullAndEmptyArraysGoAsACountOfZeroAndAhWritesTheSameBytes()
        {
            // Null and empty both write a two-byte count of zero; reading that back gives an empty
            // array, not null, since Assert.Empty rejects null.
            Assert.Equal(new byte[] { 0, 0 }, Written(GeneratedNetworkCode._WriteArrayInt32_None, null));
            Assert.Equal(new byte[] { 0, 0 }, Written(GeneratedNetworkCode._WriteArrayInt32_None, new int[0]));
            Assert.Empty(GeneratedNetworkCode._ReadArrayInt32_None(new NetworkReader(new byte[] { 0, 0 })));
            // count 2 (low byte first), then 1 and 200 as packed uints
            Assert.Equal(new byte[] { 2, 0, 1, 0xC8, 0x01 }, Written(GeneratedNetworkCode._WriteArrayInt32_None, new[] { 1, 200 }));
            foreach (int[] value in new[] { null, new int[0], new[] { 1, -200, 70000 } })
            {
                // The public WriteArrayInt32 must write exactly the generated writer's bytes for
                // null, for empty, and for a negative value and one above 65535.
                Assert.Equal(Written(GeneratedNetworkCode._WriteArrayInt32_None, value), Written(GeneratedNetworkCode.WriteArrayInt32, value));
            }
        }

        [Fact]
        public void EliteBuffCommandsWorkAsHostAndFromAClientAndIgnoreIndicesOutsideTheCatalog()
        {
            CharacterBody body = SpawnPlayer();
            XenoSampleBehaviour behaviour = body.GetComponent<XenoSampleBehaviour>();
            BuffIndex red = RoR2Content.Buffs.AffixRed.buffIndex;
            BuffIndex blue = RoR2Content.Buffs.AffixBlue.buffIndex;

            behaviour.CallCmdAddEliteBuff((int)red);
            Assert.True(body.HasBuff(red));
            behaviour.CallCmdRemoveEliteBuff((int)red);
            Assert.False(body.HasBuff(red));

            // A snapshot of every buff count in the catalog, taken after red was removed.
            int[] Counts() => Enumerable.Range(0, BuffCatalog.buffCount).Select(i => body.GetBuffCount((BuffIndex)i)).ToArray();
            int[] before = Counts();
            try
            {
                // As a client, the same calls still change the body's buffs, and adding blue
                // leaves red removed.
                NetworkServer.active = false;
                behaviour.CallCmdAddEliteBuff((int)blue);
                Assert.True(body.HasBuff(blue));
                Assert.False(body.HasBuff(red));
                behaviour.CallCmdRemoveEliteBuff((int)blue);
                Assert.False(body.HasBuff(blue));
                // -1 and buffCount lie just outside the valid range of 0 to buffCount-1; both are
                // sent in each mode.
                behaviour.CallCmdAddEliteBuff(-1);
                behaviour.CallCmdAddEliteBuff(BuffCatalog.buffCount);
            }
            finally
            {
                NetworkServer.active = true;
            }
            behaviour.CallCmdAddEliteBuff(-1);
            behaviour.CallCmdAddEliteBuff(BuffCatalog.buffCount);
            // No index outside the catalog may change any count, in either mode.
            Assert.Equal(before, Counts());
        }
    }
}
