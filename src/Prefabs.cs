/*
 * Builds, once at load time, the prefabs, materials, buffs, damage types, drone and HUD additions
 * that the rest of the mod reads from these static fields. CreatePrefabs is the entry point: it
 * patches the shared HUD asset, calls CreateDronePrefab first, and then clones and edits game
 * assets into projectiles, ghosts and effects. Most objects are cloned with
 * PrefabAPI.InstantiateClone and then registered through ContentAddition, so each field must be
 * fully set up before it is registered. The asset bundle, the config entries and the MainPlugin
 * colours and description strings must already be loaded, because they are read here. Assets are
 * loaded through the blocking Load helper.
 */
using System.Collections.Generic;
using System.Linq;
using System;


using UnityEngine;
using RoR2.Projectile;
using UnityEngine.Networking;
using System.Runtime.CompilerServices;
using UnityEngine.UI;
using EntityStates;
using R2API.Utils;
using RoR2.CharacterAI;
using RoR2.Skills;
using RoR2;
using RoR2.Audio;
using UnityEngine.AddressableAssets;
using RoR2.UI;
using TMPro;
using On;
using Rewired.ComponentControls.Effects;
using R2API;

namespace Xenologist
{
    /// <summary>
    /// Static holder for every asset the mod makes. The fields stay null until CreatePrefabs runs,
    /// and the method is meant to run once, since each call reserves new damage types and registers
    /// new content.
    /// </summary>
    class Prefabs
    {
        /// <summary>
        /// Set near the end of CreatePrefabs. It is a clone of the bundle's crosshair with
        /// XenoCrosshairBehaviour added, sized to 85 by 85 units.
        /// </summary>
        internal static GameObject crosshairPrefab;
        /// <summary>
        /// HUD panel with nine tooltipped sample slots. It stays null when the HUD prefab lacks the
        /// SpringCanvas/BottomRightCluster/Scaler path.
        /// </summary>
        internal static GameObject samplePanel;
        /// <summary>
        /// Networked pickup prefab. It removes itself after 20 seconds and carries
        /// SampleInteraction, so callers spawn it rather than build their own.
        /// </summary>
        internal static GameObject samplePickup;
        
        /// <summary>
        /// Nine copies of the pickup's material, one per sample type, differing only in colour.
        /// They are made last in CreatePrefabs, so they are null until the whole method finishes.
        /// </summary>
        internal static Material neutral;
        internal static Material blazing;
        internal static Material overloading;
        internal static Material glacial;
        internal static Material mending;
        internal static Material malachite;
        internal static Material celestine;
        internal static Material perfected;
        internal static Material voidtouched;

        /// <summary>
        /// Clone of the Huntress tracking indicator. Only two of its sprite layers stay visible,
        /// and both spin.
        /// </summary>
        internal static GameObject scanIndicator;
        /// <summary>
        /// The syringe projectile and its per-sample ghosts. Each variant ghost is cloned from
        /// syringeProjectileGhost after that base is fully configured, so changes to the base only
        /// reach a variant if they are made before its clone line.
        /// </summary>
        internal static GameObject syringeProjectile;
        internal static GameObject syringeProjectileGhost;
        internal static GameObject syringeProjectileGhostBlazing;
        internal static GameObject syringeProjectileGhostOverloading;
        internal static GameObject syringeProjectileGhostGlacial;
        internal static GameObject syringeProjectileGhostMending;
        internal static GameObject syringeProjectileGhostMalachite;
        internal static GameObject syringeProjectileGhostCelestine;
        internal static GameObject syringeProjectileGhostPerfected;
        internal static GameObject syringeProjectileGhostVoidtouched;

        /// <summary>
        /// Clone of the finished syringeProjectile with OverloadBounce added.
        /// </summary>
        internal static GameObject syringeOverloadProjectile;
        internal static GameObject syringeVoidHitEffect;
        internal static GameObject syringeMendingImpactEffect;
        internal static GameObject syringeCelestineImpactEffect;
        internal static GameObject boomerangProjectile;
        internal static GameObject boomerangProjectileGhost;
        internal static GameObject boomerangBlazingExplosion;
        internal static GameObject gravSphere;
        internal static GameObject boomerangVoidHitEffect;

        /// <summary>
        /// Orb projectile for the charged special, plus the tracer and the per-sample effects used
        /// with it.
        /// </summary>
        internal static GameObject baseSpecialOrbProjectile;        
        internal static GameObject baseSpecialOrbProjectileGhost;
        internal static GameObject neutralSpecialTracer;        
        internal static GameObject celestineSpecialAttachment;
        internal static GameObject malachiteSpecialExplosion;
        internal static GameObject blazingSpecialConeFX;
        internal static GameObject voidSpecialPreExplosionEffect;
        /// <summary>
        /// Body and master for the drone are built in CreateDronePrefab, which runs before any
        /// other asset in CreatePrefabs.
        /// </summary>
        internal static GameObject droneBody;
        internal static GameObject scanLines;
        internal static GameObject homingMalachiteSpike;
        internal static GameObject muzzleflashNeutral;
        internal static GameObject muzzleflashBlazing;
        internal static GameObject muzzleflashOverloading;
        internal static GameObject muzzleflashGlacial;
        internal static GameObject muzzleflashMending;
        internal static GameObject muzzleflashMalachite;
        internal static GameObject muzzleflashCelestine;
        internal static GameObject muzzleflashPerfected;
        internal static GameObject muzzleflashVoidtouched;

        /// <summary>
        /// Buff definitions, all created with Utils.NewBuffDef. celestineBuff must exist before the
        /// Celestine ward is built, because the ward copies the reference when it is created.
        /// </summary>
        internal static BuffDef dmgUp;

        internal static BuffDef slow;
        internal static BuffDef curse;
        internal static BuffDef celestineBuff;
        internal static BuffDef temp;

        internal static BuffDef neutralSampleBuff;
        internal static BuffDef sunder;
        internal static BuffDef enemySpeedBuff;

        /// <summary>
        /// Scan buffs, created in CreateDronePrefab with the shared scanIcon sprite and a
        /// per-sample colour.
        /// </summary>
        internal static BuffDef neutralScan;
        internal static BuffDef blazingScan;
        internal static BuffDef perfectedScan;

        /// <summary>
        /// One pickup buff per non-neutral sample type. They share one icon and differ only in name
        /// and colour.
        /// </summary>
        internal static BuffDef blazingPickup;
        internal static BuffDef overloadingPickup;
        internal static BuffDef glacialPickup;
        internal static BuffDef mendingPickup;
        internal static BuffDef malachitePickup;
        internal static BuffDef celestinePickup;
        internal static BuffDef perfectedPickup;
        internal static BuffDef voidtouchedPickup;

        /// <summary>
        /// Modded damage types. collect and bigCollect are reserved in CreatePrefabs and
        /// disableHealing in CreateDronePrefab. Each reservation yields a new value, so these must
        /// be read only after that setup has run.
        /// </summary>
        internal static DamageAPI.ModdedDamageType collect;
        internal static DamageAPI.ModdedDamageType bigCollect;
        internal static DamageAPI.ModdedDamageType disableHealing;

        /// <summary>
        /// Master prefab that links to droneBody through CharacterMaster.bodyPrefab.
        /// </summary>
        internal static GameObject droneMaster { get; set; }
        /// <summary>
        /// Deployable slot whose limit comes from DeployableCount.
        /// </summary>
        internal static DeployableSlot drone;
        /// <summary>
        /// Loads an Addressables asset synchronously. WaitForCompletion blocks until the handle
        /// finishes, so every caller receives the asset itself and never a pending handle.
        /// </summary>
        internal static T Load<T>(string path)
        {
            return Addressables.LoadAssetAsync<T>(path).WaitForCompletion();
        }
        /// <summary>
        /// Builds every asset in a fixed order. The HUD comes first, then the drone, buffs, scan
        /// indicator, syringe, boomerang, special, extra effects, crosshair and pickup. Later steps
        /// read fields and locals made by earlier ones, for example syringeGhostMain, celestineBuff
        /// and the finished syringeProjectile, so reordering blocks can leave null references or
        /// missing inherited settings.
        /// </summary>
        internal static void CreatePrefabs()
        {
            // Loads the shared HUD asset rather than a clone. The components and children added
            // below therefore appear in every HUD made from it afterwards.
            GameObject hudPrefab = Load<GameObject>("RoR2/Base/UI/HUDSimple.prefab");
            UnityEngine.Object.DontDestroyOnLoad(hudPrefab);

            // HUDTracker is added even when the panel lookup below fails. In that case its
            // samplePanel is simply left unassigned.
            HUDTracker tracker = hudPrefab.AddComponent<HUDTracker>();
            // Each level of this path is tested in turn, using Unity's overloaded bool on
            // Transform. A missing child skips the whole panel without throwing.
            Transform springCanvas = hudPrefab.GetComponent<HUD>().mainUIPanel.transform.Find("SpringCanvas");

            if (springCanvas)
            {
                Transform bottomRightCluster = springCanvas.Find("BottomRightCluster");
                if (bottomRightCluster)
                {
                    Transform scaler = bottomRightCluster.Find("Scaler");
                    if (scaler)
                    {
                        // The bundle prefab is instantiated and placed under Scaler. It is raised
                        // 300 units on local Y and its scale is reset to one, so the parent's
                        // scale doesn't shrink or grow it.
                        samplePanel = GameObject.Instantiate(Assets.MainAssetBundle.LoadAsset<GameObject>("SamplePanel"));
                        samplePanel.transform.SetParent(scaler);
                        samplePanel.transform.localPosition = Vector2.up * 300f;
                        samplePanel.transform.localScale = Vector3.one;
                        // The ChildLocator must expose children sample0 to sample8. FindChild on a
                        // missing name returns null, and the .gameObject access here would then
                        // throw.
                        ChildLocator child = samplePanel.GetComponent<ChildLocator>();
                        // Each slot gets a coloured title and a body built from TOOLTIPBASE with
                        // four arguments: the primary, secondary, utility and special descriptions
                        // for that index. A newline is appended to every argument except the last,
                        // so the four lines stack without a trailing break.
                        AddPopup(child.FindChild("sample0").gameObject).SetStrings("<color=#c7dad8>Neutral</color>", 
                            string.Format(MainPlugin.TOOLTIPBASE, MainPlugin.PRIMARY0DESCRIPTION + Environment.NewLine, MainPlugin.SECONDARY0DESCRIPTION + Environment.NewLine, MainPlugin.UTILITY0DESCRIPTION + Environment.NewLine, MainPlugin.SPECIAL0DESCRIPTION));

                        AddPopup(child.FindChild("sample1").gameObject).SetStrings("<color=#cb3526>Blazing</color>",
                            string.Format(MainPlugin.TOOLTIPBASE, MainPlugin.PRIMARY1DESCRIPTION + Environment.NewLine, MainPlugin.SECONDARY1DESCRIPTION + Environment.NewLine, MainPlugin.UTILITY1DESCRIPTION + Environment.NewLine, MainPlugin.SPECIAL1DESCRIPTION));

                        AddPopup(child.FindChild("sample2").gameObject).SetStrings("<color=#4262db>Overloading</color>",
                            string.Format(MainPlugin.TOOLTIPBASE, MainPlugin.PRIMARY2DESCRIPTION + Environment.NewLine, MainPlugin.SECONDARY2DESCRIPTION + Environment.NewLine, MainPlugin.UTILITY2DESCRIPTION + Environment.NewLine, MainPlugin.SPECIAL2DESCRIPTION));

                        AddPopup(child.FindChild("sample3").gameObject).SetStrings("<color=#d6f6f6>Glacial</color>",
                            string.Format(MainPlugin.TOOLTIPBASE, MainPlugin.PRIMARY3DESCRIPTION + Environment.NewLine, MainPlugin.SECONDARY3DESCRIPTION + Environment.NewLine, MainPlugin.UTILITY3DESCRIPTION + Environment.NewLine, MainPlugin.SPECIAL3DESCRIPTION));

                        AddPopup(child.FindChild("sample4").gameObject).SetStrings("<color=#a1e74f>Mending</color>",
                            string.Format(MainPlugin.TOOLTIPBASE, MainPlugin.PRIMARY4DESCRIPTION + Environment.NewLine, MainPlugin.SECONDARY4DESCRIPTION + Environment.NewLine, MainPlugin.UTILITY4DESCRIPTION + Environment.NewLine, MainPlugin.SPECIAL4DESCRIPTION));

                        AddPopup(child.FindChild("sample5").gameObject).SetStrings("<color=#94d39c>Malachite</color>",
                            string.Format(MainPlugin.TOOLTIPBASE, MainPlugin.PRIMARY5DESCRIPTION + Environment.NewLine, MainPlugin.SECONDARY5DESCRIPTION + Environment.NewLine, MainPlugin.UTILITY5DESCRIPTION + Environment.NewLine, MainPlugin.SPECIAL5DESCRIPTION));

                        AddPopup(child.FindChild("sample6").gameObject).SetStrings("<color=#94d7d6>Celestine</color>",
                            string.Format(MainPlugin.TOOLTIPBASE, MainPlugin.PRIMARY6DESCRIPTION + Environment.NewLine, MainPlugin.SECONDARY6DESCRIPTION + Environment.NewLine, MainPlugin.UTILITY6DESCRIPTION + Environment.NewLine, MainPlugin.SPECIAL6DESCRIPTION));

                        AddPopup(child.FindChild("sample7").gameObject).SetStrings("<color=#394d63>Perfected</color>",
                            string.Format(MainPlugin.TOOLTIPBASE, MainPlugin.PRIMARY7DESCRIPTION + Environment.NewLine, MainPlugin.SECONDARY7DESCRIPTION + Environment.NewLine, MainPlugin.UTILITY7DESCRIPTION + Environment.NewLine, MainPlugin.SPECIAL7DESCRIPTION));

                        AddPopup(child.FindChild("sample8").gameObject).SetStrings("<color=#db71ed>Voidtouched</color>",
                            string.Format(MainPlugin.TOOLTIPBASE, MainPlugin.PRIMARY8DESCRIPTION + Environment.NewLine, MainPlugin.SECONDARY8DESCRIPTION + Environment.NewLine, MainPlugin.UTILITY8DESCRIPTION + Environment.NewLine, MainPlugin.SPECIAL8DESCRIPTION));

                        // Every TextMeshPro label in the panel, including nested ones, is switched
                        // to the game's drop-shadow font so it matches the rest of the HUD.
                        TMP_FontAsset possibleFontAsset = Load<TMP_FontAsset>("RoR2/Base/Common/Fonts/Bombardier/tmpBombDropshadow.asset");
                        foreach (TextMeshProUGUI text in samplePanel.GetComponentsInChildren<TextMeshProUGUI>())
                        {
                            text.font = possibleFontAsset;
                        }

                        // The tracker only receives the panel once it has been fully built.
                        tracker.samplePanel = samplePanel;
                    }
                }
            }

            #region drone
            // Runs before any other asset. It reserves disableHealing and makes the scan buffs and
            // drone that the rest of the mod reads.
            CreateDronePrefab();            
            #endregion

            #region effects

            #region sample stuff

            // Two damage types are reserved here. Each call returns a fresh value, so running
            // CreatePrefabs again would leave earlier references pointing at different types.
            collect = DamageAPI.ReserveDamageType();
            bigCollect = DamageAPI.ReserveDamageType();

            #region pickup debuffs
            // The third and fourth arguments are the same for all eight pickup buffs. Only the
            // name and the MainPlugin colour change between them.
            blazingPickup = Utils.NewBuffDef("Blazing Pickup", true, false, Assets.MainAssetBundle.LoadAsset<Sprite>("arrowUpIcon"), MainPlugin.blazingColor);
            overloadingPickup = Utils.NewBuffDef("Overloading Pickup", true, false, Assets.MainAssetBundle.LoadAsset<Sprite>("arrowUpIcon"), MainPlugin.overloadingColor);
            glacialPickup = Utils.NewBuffDef("Glacial Pickup", true, false, Assets.MainAssetBundle.LoadAsset<Sprite>("arrowUpIcon"), MainPlugin.glacialColor);
            mendingPickup = Utils.NewBuffDef("Mending Pickup", true, false, Assets.MainAssetBundle.LoadAsset<Sprite>("arrowUpIcon"), MainPlugin.mendingColor);
            malachitePickup = Utils.NewBuffDef("Malachite Pickup", true, false, Assets.MainAssetBundle.LoadAsset<Sprite>("arrowUpIcon"), MainPlugin.malachiteColor);
            celestinePickup = Utils.NewBuffDef("Celestine Pickup", true, false, Assets.MainAssetBundle.LoadAsset<Sprite>("arrowUpIcon"), MainPlugin.celestineColor);
            perfectedPickup = Utils.NewBuffDef("Perfected Pickup", true, false, Assets.MainAssetBundle.LoadAsset<Sprite>("arrowUpIcon"), MainPlugin.perfectedColor);
            voidtouchedPickup = Utils.NewBuffDef("Voidtouched Pickup", true, false, Assets.MainAssetBundle.LoadAsset<Sprite>("arrowUpIcon"), MainPlugin.voidtouchedColor);
            #endregion

            #region effective debuffs
            dmgUp = Utils.NewBuffDef("Blazing Smart Syringe", true, false, Assets.MainAssetBundle.LoadAsset<Sprite>("arrowUpIcon"), MainPlugin.blazingColor);
            // Slow, curse and sunder pass one extra trailing true that the other buffs leave out,
            // and they reuse the game's own icons instead of the bundle arrow.
            slow = Utils.NewBuffDef("Celestine Smart Syringe", true, false, Load<Sprite>("RoR2/Base/Common/texBuffSlow50Icon.tif"), MainPlugin.celestineColor, true);
            curse = Utils.NewBuffDef("Perfected Smart Syringe", true, false, Load<Sprite>("RoR2/Base/EclipseRun/texBuffPermanentCurse.tif"), MainPlugin.perfectedColor, true);
            // celestineBuff and temp share a name token and colour but differ in the third
            // argument. Only celestineBuff is handed to the Celestine ward further down.
            celestineBuff = Utils.NewBuffDef("XENO_SPECIAL6_NAME", false, false, Assets.MainAssetBundle.LoadAsset<Sprite>("arrowUpIcon"), MainPlugin.celestineColor);
            sunder = Utils.NewBuffDef("Sunder", true, false, Load<Sprite>("RoR2/Base/Common/texBuffSlow50Icon.tif"), MainPlugin.mendingColor * 0.6f, true);
            enemySpeedBuff = Utils.NewBuffDef("Mending Samplerang", true, false, Load<Sprite>("RoR2/Base/Common/texBuffCloakIcon.tif"), MainPlugin.mendingColor);
            #endregion
            #region sample ability states
            temp = Utils.NewBuffDef("XENO_SPECIAL6_NAME", false, true, Assets.MainAssetBundle.LoadAsset<Sprite>("arrowUpIcon"), MainPlugin.celestineColor);
            neutralSampleBuff = Utils.NewBuffDef("Neutral", false, false, Assets.MainAssetBundle.LoadAsset<Sprite>("Status_AffixNeutral"), Color.white);
            #endregion
            #region muzzleflashes

            // Shared inputs for the muzzle flash block. The texture is swapped into a material
            // copy before the glacial flash is cloned.
            GameObject muzzleflash = Load<GameObject>("RoR2/Base/LunarSkillReplacements/MuzzleflashLunarNeedle.prefab");
            Texture2D hitspark = Load<Texture2D>("RoR2/Base/Common/VFX/texOmniHitspark2Mask.png");
            #region scan
            // Cloned without network registration, because the indicator is purely visual.
            scanIndicator = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Huntress/HuntressTrackingIndicator.prefab"), "XenoScanIndicator", false);

            // Removes the indicator's built-in rotator. Rotation is then re-added only on the two
            // layers kept below.
            GameObject.Destroy(scanIndicator.GetComponentInChildren<RotateAroundAxis>());

            // Every sprite starts fully transparent. Only renderers whose parent sits at sibling
            // index 0 or 1 get a colour back, so every other layer stays invisible.
            foreach (SpriteRenderer render in scanIndicator.GetComponentsInChildren<SpriteRenderer>())
            {                
                render.color = Color.clear;
                int siblingIndex = render.transform.parent.GetSiblingIndex();

                // For index 0 the layer gets the inner sprite at 0.2 scale and about 22% opacity
                // (alpha 0.21569), plus a rotator set up with -60 on Z. Index 1 first receives the
                // same settings and is then overridden with the outer sprite and a
                // fastRotationSpeed of 60.
                if (siblingIndex == 0 || siblingIndex == 1)
                {
                    RotateAroundAxis rotator = Utils.AddRotationComponent(render.gameObject, -60f, RotateAroundAxis.RotationAxis.Z);

                    render.sprite = Assets.MainAssetBundle.LoadAsset<Sprite>("scanIndicatorInner");
                    render.transform.localPosition = Vector3.zero;
                    render.transform.localScale = Vector3.one * 0.2f;
                    render.color = new Color(1f, 1f, 1f, 0.21569f);

                    if (siblingIndex == 1)
                    {
                        render.sprite = Assets.MainAssetBundle.LoadAsset<Sprite>("scanIndicatorOuter");

                        rotator.fastRotationSpeed = 60f;
                    }
                }
            }

            #endregion

            // edit is a separate Material instance, so the texture change it carries doesn't touch
            // the game's own LunarGolem material, which the next line also passes in unmodified.
            Material edit = UnityEngine.Object.Instantiate(Load<Material>("RoR2/Base/LunarGolem/matLunarGolemChargeGlow.mat").SwapTexture(hitspark));
            muzzleflashGlacial = PrefabAPI.InstantiateClone(muzzleflash.SwapMaterials(new Material[] { null, Load<Material>("RoR2/Base/LunarGolem/matLunarGolemChargeGlow.mat"), edit }), "muzzleflashGlacial", false);
            ContentAddition.AddEffect(muzzleflashGlacial);
            #endregion
            #region syringeprojectile

            // Base syringe ghost. Everything set from here to DisablePooling is copied into each
            // variant ghost cloned afterwards.
            syringeProjectileGhost = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Treebot/SyringeGhost.prefab"), "XenoSyringeProjectileGhost", false);

            MeshRenderer syringeRenderer = syringeProjectileGhost.GetComponentInChildren<MeshRenderer>();
            syringeRenderer.material = Load<Material>("RoR2/Base/Syringe/matSyringe.mat");
            syringeRenderer.transform.localPosition = Vector3.zero;
            // Narrower on X and Z than on Y (0.6, 1, 0.6) for a thinner needle, and centred on the
            // ghost root.
            syringeRenderer.transform.localScale = new Vector3(0.6f, 1f, 0.6f);

            syringeProjectileGhost.GetComponentInChildren<TrailRenderer>().material = Load<Material>("RoR2/Base/Common/VFX/matOpaqueDustTrailLonger.mat");

            // MainModule writes through to the particle system. Hierarchy scaling makes the
            // particles follow the transform scale, so the scale curve below shrinks them together
            // with the mesh. This local is read again later for the neutral tracer's start colour.
            var syringeGhostMain = syringeProjectileGhost.GetComponentInChildren<ParticleSystem>().main;
            syringeGhostMain.scalingMode = ParticleSystemScalingMode.Hierarchy;
            
            syringeProjectileGhost.GetComponentInChildren<ParticleSystemRenderer>().material = Load<Material>("RoR2/Base/Common/VFX/matOmniHitspark2Generic.mat");

            // Grows the ghost along a linear 0-to-1 curve over 0.15 seconds. At 0.075 seconds it
            // is half size, which hides the pop-in at the muzzle.
            ObjectScaleCurve scaleCurve = syringeProjectileGhost.AddComponent<ObjectScaleCurve>();
            scaleCurve.useOverallCurveOnly = true;
            scaleCurve.overallCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            scaleCurve.timeMax = 0.15f;

            Utils.DisablePooling(syringeProjectileGhost);            

            // Each variant clones the configured base and passes three materials to NewSyringe.
            // Variants that need more (Celestine and Perfected) are edited further below.
            syringeProjectileGhostBlazing = PrefabAPI.InstantiateClone(syringeProjectileGhost, "XenoSyringeProjectileGhostBlazing", false).NewSyringe(new Material[] { Load<Material>("RoR2/Base/MagmaWorm/matMagmaWormMuzzleFlash.mat"), Load<Material>("RoR2/Base/MagmaWorm/matMagmaWormFireballTrail.mat"), Load<Material>("RoR2/Base/Common/VFX/matFirePillarParticle.mat") });

            syringeProjectileGhostOverloading = PrefabAPI.InstantiateClone(syringeProjectileGhost, "XenoSyringeProjectileGhostOverloading", false).NewSyringe(new Material[] { Load<Material>("RoR2/Base/Mage/matMageMatrixTriLightning.mat"), Load<Material>("RoR2/Base/Common/VFX/matLightningLongBlue.mat"), Load<Material>("RoR2/Base/Mage/matMageMatrixDirectionalLightning.mat") });

            syringeProjectileGhostGlacial = PrefabAPI.InstantiateClone(syringeProjectileGhost, "XenoSyringeProjectileGhostGlacial", false).NewSyringe(new Material[] { Load<Material>("RoR2/Base/LunarGolem/matLunarGolemShield.mat"), Load<Material>("RoR2/Base/EliteLunar/matEliteLunarDonut.mat"), Load<Material>("RoR2/DLC1/LunarSun/matLunarSunProjectile.mat") });

            syringeProjectileGhostMending = PrefabAPI.InstantiateClone(syringeProjectileGhost, "XenoSyringeProjectileGhostMending", false).NewSyringe(new Material[] { Load<Material>("RoR2/Base/Treebot/matTreebotSyringeTrailHealing.mat"), Load<Material>("RoR2/Base/Common/VFX/matHealTrail.mat"), Load<Material>("RoR2/Base/Common/VFX/matHealingCross.mat") });

            syringeProjectileGhostMalachite = PrefabAPI.InstantiateClone(syringeProjectileGhost, "XenoSyringeProjectileGhostMalachite", false).NewSyringe(new Material[] {Load<Material>("RoR2/Base/ElitePoison/matElitePoisonPickup.mat"), Load<Material>("RoR2/Base/ElitePoison/matElitePoisonDarkTrail.mat"), Load<Material>("RoR2/Base/Croco/matCrocoPoisonBillboard.mat") });

            syringeProjectileGhostCelestine = PrefabAPI.InstantiateClone(syringeProjectileGhost, "XenoSyringeProjectileGhostCelestine", false).NewSyringe(new Material[] {Load<Material>("RoR2/DLC1/ancientloft/matAncientLoft_CircleArchwayGreen.mat"), Load<Material>("RoR2/DLC1/AcidLarva/matAcidLarvaTrail.mat"), Load<Material>("RoR2/DLC1/ancientloft/matAncientLoft_CircleArchwayGreen.mat") });
            // Besides its materials, the Celestine ghost gets a cyan trail start and local-space
            // mesh particles drawn with the concentric-circles mesh, squashed to 0.3 on X and Y.
            syringeProjectileGhostCelestine.GetComponentInChildren<TrailRenderer>().startColor = Color.cyan;
            ParticleSystemRenderer celestineRenderer = syringeProjectileGhostCelestine.GetComponentInChildren<ParticleSystemRenderer>();
            celestineRenderer.alignment = ParticleSystemRenderSpace.Local;
            celestineRenderer.renderMode = ParticleSystemRenderMode.Mesh;
            celestineRenderer.mesh = Load<GameObject>("RoR2/Base/artifactworld/mdlArtifactConcentricCircles.fbx").GetComponent<MeshFilter>().mesh;
            celestineRenderer.transform.localScale = new Vector3(0.3f, 0.3f, 1f);

            syringeProjectileGhostPerfected = PrefabAPI.InstantiateClone(syringeProjectileGhost, "XenoSyringeProjectileGhostPerfected", false).NewSyringe(new Material[] {Load<Material>("RoR2/Base/LunarWisp/matLunarWispMuzzleRings.mat"), Load<Material>("RoR2/DLC1/VoidRaidCrab/matVoidRaidCrabTrailBlue.mat"), Load<Material>("RoR2/Base/LunarWisp/matLunarWispBombChargeTrail.mat") });
            // Perfected particles are doubled in size through their transform. Hierarchy scaling,
            // set on the base, is what lets this take effect.
            syringeProjectileGhostPerfected.GetComponentInChildren<ParticleSystemRenderer>().transform.localScale = Vector3.one * 2f;

            syringeProjectileGhostVoidtouched = PrefabAPI.InstantiateClone(syringeProjectileGhost, "XenoSyringeProjectileGhostVoidtouched", false).NewSyringe(new Material[] {Load<Material>("RoR2/DLC1/BearVoid/matBearVoidShield.mat"), Load<Material>("RoR2/DLC1/VoidSurvivor/matVoidSurvivorBeamTrail.mat"), Load<Material>("RoR2/DLC1/ChainLightningVoid/matLightningVoid.mat") });


            // Uses the two-argument InstantiateClone, so unlike the ghosts this clone is
            // registered for networking, which a spawned projectile needs.
            syringeProjectile = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Treebot/SyringeProjectile.prefab"), "XenoSyringeProjectile");
            ProjectileController syringeProjectileController = syringeProjectile.GetComponent<ProjectileController>();
            // The address is cleared alongside assigning ghostPrefab, so the cloned controller
            // carries no reference to the original game ghost.
            syringeProjectileController.ghostPrefabAddress = null;
            syringeProjectileController.ghostPrefab = syringeProjectileGhost;
            syringeProjectile.GetComponent<ProjectileSingleTargetImpact>().impactEffect = Load<GameObject>("RoR2/Base/Mage/MuzzleflashMageLightningLargeWithTrail.prefab");
            ProjectileSimple proj = syringeProjectile.GetComponent<ProjectileSimple>();
            // Keeps ProjectileSimple applying the 130 speed after launch.
            // ProjectileSteerTowardTarget can then turn the syringe and its velocity follows the
            // new heading.
            proj.updateAfterFiring = true;
            proj.desiredForwardSpeed = 130f;
            syringeProjectile.AddComponent<SyringeBehaviour>();
            syringeProjectile.AddComponent<ProjectileSteerTowardTarget>();
            // Added disabled, so each spawned syringe starts with the malachite targeting off.
            syringeProjectile.AddComponent<MalachiteTargetFinder>().enabled = false;

            ContentAddition.AddProjectile(syringeProjectile);
            #endregion    
            #region syringe vfx
            // The scale is reset to one, and while walking the renderers the "Nova Sphere" part is
            // switched off and "LightShafts" gets a length scale of 1. Renderers with any other
            // name are left as cloned.
            syringeMendingImpactEffect = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/DLC1/EliteEarth/AffixEarthHealExplosion.prefab"), "XenoSyringeMendingImpactEffect", false);
            syringeMendingImpactEffect.transform.localScale = Vector3.one;
            foreach (var particleRenderer in syringeMendingImpactEffect.GetComponentsInChildren<ParticleSystemRenderer>())
            {
                switch (particleRenderer.name)
                {
                    case "Nova Sphere":
                        particleRenderer.gameObject.SetActive(false);
                        break;
                    case  "LightShafts":
                        particleRenderer.lengthScale = 1f;
                        break;
                }
            }
            ContentAddition.AddEffect(syringeMendingImpactEffect);

            // Recoloured with the Celestine colour. Its ring and goo parts share the haunted
            // replacement material, the light shafts are shrunk to 0.4 and the chunks are hidden.
            syringeCelestineImpactEffect = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/DLC1/FlyingVermin/VerminSpitImpactEffect.prefab"), "XenoSyringeCelestineImpactEffect", false);
            syringeCelestineImpactEffect.GetComponentInChildren<Light>().color = MainPlugin.celestineColor;
            Material renderMat = Load<Material>("RoR2/Base/EliteHaunted/matEliteHauntedParticleReplacement.mat");
            foreach (var particleRenderer in syringeCelestineImpactEffect.GetComponentsInChildren<ParticleSystemRenderer>())
            {
                switch (particleRenderer.name)
                {
                    case "Ring, Mesh":
                        particleRenderer.material = renderMat;
                        break;
                    case "Goo":
                        particleRenderer.material = renderMat;
                        break;
                    case "LightShafts":
                        particleRenderer.transform.localScale = Vector3.one * 0.4f;
                        break;
                    case "Chunks":
                        particleRenderer.gameObject.SetActive(false);
                        break;
                }
            }
            ContentAddition.AddEffect(syringeCelestineImpactEffect);

            syringeVoidHitEffect = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/DLC1/CritGlassesVoid/CritGlassesVoidExecuteEffect.prefab"), "XenoSyringeProjectile", false);
            // GetComponentsInChildren returns renderers depth first, so this hides the last
            // renderer in hierarchy order. It needs at least one renderer to be present.
            var particles = syringeVoidHitEffect.GetComponentsInChildren<ParticleSystemRenderer>();
            particles[particles.Length - 1].gameObject.SetActive(false);
            ContentAddition.AddEffect(syringeVoidHitEffect);
            #endregion            
            #region boomerang vfx

            // Trail material for the boomerang ghost's three trails, built by swapping a grass
            // texture into a copy of a railgunner material.
            Material boomerang = UnityEngine.Object.Instantiate(Load<Material>("RoR2/DLC1/Railgunner/matRailgunBackpackReboot.mat").SwapTexture(Load<Texture2D>("RoR2/Base/rootjungle/spmRJgrass1_Extra.png")));
            Material mageFireStarburst = Load<Material>("RoR2/Base/Common/VFX/mageMageFireStarburst.mat");
            Material whiteArtifactGlass = Load<Material>("RoR2/Base/artifactworld/matArtifactGlass.mat");

            // Visual-only sphere. Its first child is shrunk to 0.08, and its ghost controller is
            // removed so it isn't treated as a projectile ghost.
            gravSphere = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Grandparent/GrandparentGravSphereGhost.prefab"), "XenoBoomerangGravSphere", false);
            gravSphere.transform.GetChild(0).localScale = Vector3.one * 0.08f;
            UnityEngine.Object.Destroy(gravSphere.GetComponent<ProjectileGhostController>());
            // Hierarchy scaling lets the particles follow the 0.08 child scale and any scale
            // applied later.
            foreach (ParticleSystem particleSys in gravSphere.GetComponentsInChildren<ParticleSystem>())
            {
                var main = particleSys.main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
            gravSphere.SwapMaterials(new Material[] { Load<Material>("RoR2/Base/EliteLunar/matEliteLunarParticleReplacement.mat"), whiteArtifactGlass, whiteArtifactGlass, Load<Material>("RoR2/Base/EliteLunar/matEliteLunarPickup.mat"), Load<Material>("RoR2/DLC1/LunarSun/matLunarSunProjectile.mat") });
            // The scythe mesh from the non-ghost prefab is copied under the sphere and moved to
            // first sibling. From here on GetChild(0) returns the scythe, but the earlier 0.08
            // scale was already applied to the former first child.
            GameObject gravSphereScythe = GameObject.Instantiate(Load<GameObject>("RoR2/Base/Grandparent/GrandparentGravSphere.prefab").transform.GetChild(0).gameObject, gravSphere.transform);
            gravSphereScythe.GetComponent<MeshRenderer>().material = Load<Material>("RoR2/Base/Common/matTeamAreaIndicatorFullPlayer.mat");
            gravSphereScythe.transform.SetAsFirstSibling();
            gravSphereScythe.transform.localPosition = Vector3.zero;

            boomerangBlazingExplosion = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/ExplosivePotDestructible/ExplosivePotExplosion.prefab"), "XenoBoomerangBlazingExplosion", false);
            boomerangBlazingExplosion.SwapMaterials(new Material[] { whiteArtifactGlass, Load<Material>("RoR2/Base/Common/VFX/matPotExplosion.mat"), Load<Material>("RoR2/Base/Common/VFX/matTracerBright.mat") , mageFireStarburst, mageFireStarburst });
            ContentAddition.AddEffect(boomerangBlazingExplosion);

            // Only the mesh is taken from the shuriken ghost and is swapped into the boomerang's
            // first mesh filter below.
            Mesh mesh = Load<GameObject>("RoR2/DLC1/Assassin2/AssassinShurikenGhost.prefab").GetComponentInChildren<MeshFilter>().mesh;

            // The first child of the glaive orb effect becomes the ghost root. A
            // ProjectileGhostController is added because the projectile will drive this object as
            // its ghost.
            boomerangProjectileGhost = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Huntress/HuntressGlaiveOrbEffect.prefab").transform.GetChild(0).gameObject, "XenoSyringeProjectileGhost", false);
            boomerangProjectileGhost.AddComponent<ProjectileGhostController>();
            MeshFilter[] meshFilters = boomerangProjectileGhost.GetComponentsInChildren<MeshFilter>();
            // The first mesh filter is the spinning blade, at 720 degrees per second on Y (two
            // turns a second) and 1.5 scale. The second is a ring laid flat by a 90 degree X
            // rotation at 0.15 scale. This assumes the hierarchy holds at least two mesh filters
            // in that order.
            meshFilters[0].GetComponent<RotateObject>().rotationSpeed = new Vector3(0f, 720f, 0f);
            meshFilters[0].mesh = mesh;
            meshFilters[0].transform.localRotation = Quaternion.identity;
            meshFilters[0].transform.localScale = Vector3.one * 1.5f;
            meshFilters[0].GetComponent<MeshRenderer>().material = Load<Material>("RoR2/Base/EliteLightning/matEliteLightningPickup.mat");
            meshFilters[1].transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            meshFilters[1].transform.localScale = Vector3.one * 0.15f;
            meshFilters[1].GetComponent<MeshRenderer>().material = Load<Material>("RoR2/DLC1/VoidRaidCrab/matVoidRaidCrabTrailBlue.mat");

            // A copy of the ring is made as its sibling, at zero scale so it draws nothing until
            // its scale is changed.
            GameObject voidRing = GameObject.Instantiate(meshFilters[1].gameObject, meshFilters[1].transform.parent);
            voidRing.transform.localScale = Vector3.zero;
            voidRing.GetComponent<MeshRenderer>().material = mageFireStarburst;

            // Three trails are placed at (0.25, 0, -0.15), (0, 0, 0.28) and (-0.25, 0, -0.15), a
            // triangle around the blade, and all three share one material. This assumes at least
            // three trails.
            TrailRenderer[] trails = boomerangProjectileGhost.GetComponentsInChildren<TrailRenderer>();
            trails[0].transform.localPosition = new Vector3(0.25f, 0f, -0.15f);
            trails[0].material = boomerang;
            trails[1].transform.localPosition = new Vector3(0f, 0f, 0.28f);
            trails[1].material = boomerang;
            trails[2].transform.localPosition = new Vector3(-0.25f, 0f, -0.15f);
            trails[2].material = boomerang;

            Utils.DisablePooling(boomerangProjectileGhost);

            // Cloned without network registration. Its effect components are then stripped and a
            // NetworkIdentity is added, so it can be spawned over the network as an object instead
            // of through the effect system.
            boomerangVoidHitEffect = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/DLC1/VoidRaidCrab/VoidRaidCrabMuzzleflashEyeMissiles.prefab"), "XenoBoomerangVoidHitEffect", false);
            UnityEngine.Object.Destroy(boomerangVoidHitEffect.GetComponent<VFXAttributes>());
            UnityEngine.Object.Destroy(boomerangVoidHitEffect.GetComponent<EffectComponent>());
            boomerangVoidHitEffect.AddComponent<BoomerangVoidBehaviour>();
            boomerangVoidHitEffect.AddComponent<NetworkIdentity>();
            // The effect lasts half a second, and hierarchy scaling lets its particles follow the
            // 0.4 root scale set below.
            boomerangVoidHitEffect.GetComponent<DestroyOnTimer>().duration = 0.5f;

            foreach (ParticleSystem particleSys in boomerangVoidHitEffect.GetComponentsInChildren<ParticleSystem>())
            {
                var main = particleSys.main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }

            boomerangVoidHitEffect.transform.localScale = Vector3.one * 0.4f;

            // Registration has to come after the NetworkIdentity is added, which is why the clone
            // above passed false.
            PrefabAPI.RegisterNetworkPrefab(boomerangVoidHitEffect);
            #endregion 
            #endregion
            #region boomerang proj

            // Built on the saw boomerang. Its damage-over-time zone is removed, and XenoBoomerang
            // is added to drive its behaviour.
            boomerangProjectile = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Saw/Sawmerang.prefab"), "XenoBoomerangProjectile");
            UnityEngine.Object.Destroy(boomerangProjectile.GetComponent<ProjectileDotZone>());
            boomerangProjectile.AddComponent<XenoBoomerang>();
            ProjectileOverlapAttack attack = boomerangProjectile.GetComponent<ProjectileOverlapAttack>();
            // A coefficient of 1 makes each overlap hit deal the projectile's full damage.
            attack.damageCoefficient = 1f;
            attack.impactEffect = Load<GameObject>("RoR2/Base/Common/VFX/OmniImpactVFXLightning.prefab");
            ProjectileController projectileController = boomerangProjectile.GetComponent<ProjectileController>();
            projectileController.ghostPrefabAddress = null;
            projectileController.ghostPrefab = boomerangProjectileGhost;
            // Client-side prediction is turned off, so clients only show the server-driven
            // projectile.
            boomerangProjectile.GetComponent<ProjectileController>().allowPrediction = false;

            ContentAddition.AddProjectile(boomerangProjectile);
            #endregion            
            #region charge special vfx and ability stuff  

            // The true argument includes inactive children, so renderers that start disabled are
            // recoloured as well.
            baseSpecialOrbProjectileGhost = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/LunarWisp/LunarWispTrackingBombGhost.prefab"), "XenoSpecialBaseOrbProjectileGhost", false);
            foreach (var particleRenderer in baseSpecialOrbProjectileGhost.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                switch (particleRenderer.name)
                {
                    case "BombOrb":
                        particleRenderer.material = Load<Material>("RoR2/Base/Huntress/matHuntressFlashExpanded.mat");
                        break;
                    case "Trail_Ps":
                        particleRenderer.material = Load<Material>("RoR2/Base/Huntress/matHuntressArrow.mat");
                        break;
                    case "Sparks":
                        particleRenderer.material = Load<Material>("RoR2/Base/Huntress/matHuntressSwingTrail.mat");
                        break;
                }
            }

            // The tracer's colour-over-lifetime is disabled, so the start colour set below stays
            // fixed for each particle's whole life.
            neutralSpecialTracer = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Golem/TracerGolem.prefab"), "XenoNeutralSpecialTracer", false);
            neutralSpecialTracer.GetComponentInChildren<ParticleSystemRenderer>().material = Load<Material>("RoR2/Base/ClayBruiser/matClayMinigunTracer.mat");
            var particleSystem = neutralSpecialTracer.GetComponentInChildren<ParticleSystem>();
            var colorOverLifetime = particleSystem.colorOverLifetime;
            colorOverLifetime.enabled = false;
            // startColor is a struct copy: the changed value is assigned to the tracer's particle
            // system.
            var startColor = syringeGhostMain.startColor;
            startColor.color = MainPlugin.neutralColor;
            startColor.mode = ParticleSystemGradientMode.Color;
            startColor.colorMin = MainPlugin.neutralColor;
            startColor.colorMax = MainPlugin.neutralColor;
            var tracerMain = particleSystem.main;
            tracerMain.startColor = startColor;
            ContentAddition.AddEffect(neutralSpecialTracer);

            // Orb projectile with a forward speed of 60, the tracking bomb's ghost and flight
            // loop, and an explosion effect.
            baseSpecialOrbProjectile = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/LemurianBruiser/LemurianBigFireball.prefab"), "XenoSpecialBaseOrbProjectile", false);
            baseSpecialOrbProjectile.GetComponent<ProjectileSimple>().desiredForwardSpeed = 60f;
            ProjectileController controller = baseSpecialOrbProjectile.GetComponent<ProjectileController>();
            controller.ghostPrefabAddress = null;
            controller.ghostPrefab = baseSpecialOrbProjectileGhost;
            controller.flightSoundLoop = Load<LoopSoundDef>("RoR2/Base/LunarWisp/lsdLunarWispTrackingBombFlight.asset");

            ProjectileImpactExplosion impactExplosion = baseSpecialOrbProjectile.GetComponent<ProjectileImpactExplosion>();
            impactExplosion.impactEffect = Load<GameObject>("RoR2/Base/LunarWisp/LunarWispTrackingBombExplosion.prefab");
            // No falloff, so every target in the blast radius takes full damage no matter its
            // distance from the centre.
            impactExplosion.falloffModel = BlastAttack.FalloffModel.None;

            ContentAddition.AddProjectile(baseSpecialOrbProjectile);
            #endregion
            #endregion
            #region extra effects


            #region overload
            // Cloned from the finished syringe projectile, so it inherits the ghost, speed,
            // steering and disabled target finder, and OverloadBounce is added on top.
            syringeOverloadProjectile = PrefabAPI.InstantiateClone(syringeProjectile, "XenoSyringeOverloadedProjectile");
            syringeOverloadProjectile.AddComponent<OverloadBounce>();
            syringeOverloadProjectile.AddComponent<SyringeBehaviour>();
            ContentAddition.AddProjectile(syringeOverloadProjectile);
            #endregion
            #region malachite
            // The explosion's parts are recoloured by name, the sound is swapped and the light is
            // set to green. Parts with unmatched names keep their original look.
            Material poisoned = Load<Material>("RoR2/Base/Croco/matPoisoned.mat");
            malachiteSpecialExplosion = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/DLC1/Railgunner/RailgunnerMineExplosion.prefab"), "XenoMalachiteSpecialExplosion", false);
            foreach (var particleRenderer in malachiteSpecialExplosion.GetComponentsInChildren<ParticleSystemRenderer>())
            {
                switch (particleRenderer.name)
                {
                    case "SparksOut":
                        particleRenderer.material = Load<Material>("RoR2/Base/ElitePoison/matElitePoisonParticleReplacement.mat");
                        break;
                    case "Flash, Colored":
                        particleRenderer.material = Load<Material>("RoR2/Base/ElitePoison/matElitePoisonDarkTrail.mat");
                        break;
                    case "Flash, White":
                        particleRenderer.material = Load<Material>("RoR2/Junk/Misc/matPoisonAura.mat");
                        break;
                    case "Sphere, Color":
                        particleRenderer.material = poisoned;
                        break;
                    case "Core":
                        particleRenderer.material = poisoned;
                        break;
                }
            }
            malachiteSpecialExplosion.GetComponent<EffectComponent>().soundName = "Play_elite_antiHeal_urchin_land";
            malachiteSpecialExplosion.GetComponentInChildren<Light>().color = Color.green;

            ContentAddition.AddEffect(malachiteSpecialExplosion);
            #endregion
            #region celestine
            // Networked clone of a bubble shield. The shield material slots are filled with twenty
            // references to one haunted material so each slot uses it.
            celestineSpecialAttachment = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/DLC1/MajorAndMinorConstruct/MegaConstructBubbleShield.prefab"), "XenoCelestineSpecialAttachment");
            var celestineShieldRenderer = celestineSpecialAttachment.GetComponentInChildren<MeshRenderer>();
            Material haunted = Load<Material>("RoR2/Base/EliteHaunted/matHauntedEliteAreaIndicator.mat");
            List<Material> shieldMaterials = new List<Material>();
            shieldMaterials.AddRange(Enumerable.Repeat<Material>(haunted, 20));
            celestineShieldRenderer.sharedMaterials = shieldMaterials.ToArray();

            // The duration is read from the config when the prefab is built. A config change made
            // after this point doesn't reach the prefab until CreatePrefabs runs again.
            celestineSpecialAttachment.AddComponent<DestroyOnTimer>().duration = Configs.specialCelestineDuration.Value;

            BuffWard wardcomp = celestineSpecialAttachment.AddComponent<BuffWard>();
            // Every 0.5 seconds the ward gives a 1-second buff to bodies within 15 units. A body
            // that stays inside keeps it, and a body that leaves loses it within about a second.
            wardcomp.radius = 15f;
            wardcomp.buffDuration = 1f;
            wardcomp.interval = 0.5f;
            wardcomp.shape = BuffWard.BuffWardShape.Sphere;
            wardcomp.buffDef = celestineBuff;

            SoundLooper looper = celestineSpecialAttachment.AddComponent<SoundLooper>();
            looper.startSound = "Play_elite_haunt_spawn";
            looper.loopSound = "Play_elite_haunt_hauntorb_activeLoop";

            // Removing the mesh collider keeps the shield from blocking movement and shots.
            UnityEngine.Object.Destroy(celestineSpecialAttachment.GetComponentInChildren<MeshCollider>());
            #endregion
            #region void
            // The ghost controller is removed so this death-bomb ghost can stand alone as an
            // effect lasting 3 seconds.
            voidSpecialPreExplosionEffect = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Nullifier/NullifierDeathBombGhost.prefab"), "XenoVoidSpecialPreExplosionEffect", false);
            UnityEngine.Object.Destroy(voidSpecialPreExplosionEffect.GetComponent<ProjectileGhostController>());
            Utils.RegisterEffect(voidSpecialPreExplosionEffect, 3f, "");
            #endregion

            #region blazing
            blazingSpecialConeFX = PrefabAPI.InstantiateClone(Assets.MainAssetBundle.LoadAsset<GameObject>("fireConeFX"), "XenoBlazingSpecialConeFX", false);
            // The cone's first child is stretched to (2, 2, 4), twice as long along local Z as it
            // is wide.
            blazingSpecialConeFX.transform.GetChild(0).transform.localScale = new Vector3(2f, 2f, 4f);
            #endregion
            #endregion

            #region crosshair
            crosshairPrefab = PrefabAPI.InstantiateClone(Assets.MainAssetBundle.LoadAsset<GameObject>("SampleCrosshair"), "XenoSampleCrosshair", false);
            crosshairPrefab.AddComponent<XenoCrosshairBehaviour>();
            crosshairPrefab.GetComponent<RectTransform>().sizeDelta = Vector2.one * 85f;
            // Color32 alpha 170 out of 255 draws the crosshair at about 67% opacity.
            crosshairPrefab.GetComponent<RawImage>().color = new Color32(255, 255, 255, 170);
            #endregion

            #region sample pickup
            // The pickup lasts 20 seconds and is moved to layer 13. Its model-panel parameters are
            // removed, and a rotation-locked rigidbody with a 1x2x1 box collider lets it fall and
            // rest without tumbling.
            samplePickup = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/NearbyDamageBonus/DisplayDiamond.prefab"), "XenoSamplePickup", false);
            samplePickup.AddComponent<DestroyOnTimer>().duration = 20f;
            samplePickup.layer = 13;
            UnityEngine.Object.Destroy(samplePickup.GetComponent<ModelPanelParameters>());
            samplePickup.AddComponent<Rigidbody>().freezeRotation = true;
            samplePickup.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
            samplePickup.AddComponent<NetworkIdentity>();

            Renderer pickupRenderer = samplePickup.GetComponentInChildren<Renderer>();
            pickupRenderer.transform.localScale = new Vector3(0.5f, 1f, 0.5f);

            // Only the renderer child spins, at 55 degrees per second on Y. The rigidbody on the
            // root stays upright because its rotation is frozen.
            RotateAroundAxis pickupRotation = pickupRenderer.gameObject.AddComponent<RotateAroundAxis>();
            pickupRotation.rotateAroundAxis = RotateAroundAxis.RotationAxis.Y;
            pickupRotation.speed = RotateAroundAxis.Speed.Fast;
            pickupRotation.fastRotationSpeed = 55f;

            samplePickup.AddComponent<SampleInteraction>().renderer = pickupRenderer;

            // A 5-unit trigger sphere on the renderer child is the interaction range. It is
            // separate from the solid box collider on the root.
            SphereCollider interactionCollider = pickupRenderer.gameObject.AddComponent<SphereCollider>();
            interactionCollider.radius = 5f;
            interactionCollider.isTrigger = true;

            samplePickup.AddComponent<Highlight>().targetRenderer = pickupRenderer;
            // The EntityLocator on the child maps hits on the child's collider back to the pickup
            // root, where SampleInteraction and the NetworkIdentity live.
            pickupRenderer.gameObject.AddComponent<EntityLocator>().entity = samplePickup;

            // Registered after the NetworkIdentity was added above, so the pickup can be spawned
            // on clients.
            PrefabAPI.RegisterNetworkPrefab(samplePickup);

            // Every sample material is an independent copy of this one with only its colour
            // changed, so recolouring one never affects the others or the prefab.
            Material pickupMaterial = pickupRenderer.material;
            neutral = UnityEngine.Object.Instantiate(pickupMaterial);
            neutral.color = MainPlugin.neutralColor;
            blazing = UnityEngine.Object.Instantiate(pickupMaterial);
            blazing.color = MainPlugin.blazingColor;
            overloading = UnityEngine.Object.Instantiate(pickupMaterial);
            overloading.color = MainPlugin.overloadingColor;
            glacial = UnityEngine.Object.Instantiate(pickupMaterial);
            glacial.color = MainPlugin.glacialColor;
            mending = UnityEngine.Object.Instantiate(pickupMaterial);
            mending.color = MainPlugin.mendingColor;
            malachite = UnityEngine.Object.Instantiate(pickupMaterial);
            malachite.color = MainPlugin.malachiteColor;
            celestine = UnityEngine.Object.Instantiate(pickupMaterial);
            celestine.color = MainPlugin.celestineColor;
            perfected = UnityEngine.Object.Instantiate(pickupMaterial);
            perfected.color = MainPlugin.perfectedColor;
            voidtouched = UnityEngine.Object.Instantiate(pickupMaterial);
            voidtouched.color = MainPlugin.voidtouchedColor;
            #endregion
        }

        /// <summary>
        /// Returns 1 no matter which master or count is passed, so the drone slot never allows more
        /// than one drone.
        /// </summary>
        internal static int DeployableCount(CharacterMaster master, int count)
        {
            return 1;
        }
        /// <summary>
        /// Reserves the healing-block damage type, creates the scan buffs and homing spike, then
        /// builds the drone body and master and registers them. The body is registered before the
        /// master, which points back at it.
        /// </summary>
        internal static void CreateDronePrefab()
        {            
            drone = DeployableAPI.RegisterDeployableSlot(DeployableCount);

            disableHealing = DamageAPI.ReserveDamageType();

            neutralScan = Utils.NewBuffDef("Neutral Scan", false, false, Assets.MainAssetBundle.LoadAsset<Sprite>("scanIcon"), MainPlugin.neutralColor);
            blazingScan = Utils.NewBuffDef("Blazing Scan", false, false, Assets.MainAssetBundle.LoadAsset<Sprite>("scanIcon"), MainPlugin.blazingColor);
            perfectedScan = Utils.NewBuffDef("Perfected Scan", false, false, Assets.MainAssetBundle.LoadAsset<Sprite>("scanIcon"), MainPlugin.perfectedColor);

            // Networked clone of the urchin seeking projectile.
            homingMalachiteSpike = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/ElitePoison/UrchinSeekingProjectile.prefab"), "HomingMlachiteSpike", true);
            // The combo starts as Generic, and disableHealing is added by reference. Every spike
            // hit then carries the modded type that other code can check.
            DamageTypeCombo newDamageTypeCombo = DamageTypeCombo.Generic;
            DamageAPI.AddModdedDamageType(ref newDamageTypeCombo, disableHealing);
            homingMalachiteSpike.GetComponent<ProjectileDamage>().damageType = newDamageTypeCombo;

            ContentAddition.AddProjectile(homingMalachiteSpike);
            LanguageAPI.Add("XENODRONE_NAME", "Spotter Drone");

            scanLines = Assets.MainAssetBundle.LoadAsset<GameObject>("ScanLines");

            // Networked clone of the healing drone body with a looping sound. Its original model
            // object is destroyed and the bundle model is put in its place.
            droneBody = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Drones/Drone2Body.prefab"), "XenoDroneBody", true);
            droneBody.AddComponent<SoundLooper>().loopSound = "Play_roboBall_attack2_mini_active_loop";
            ModelLocator locator = droneBody.GetComponent<ModelLocator>();
            UnityEngine.Object.Destroy(locator.modelTransform.gameObject);

            GameObject model = Assets.MainAssetBundle.LoadAsset<GameObject>("drone");
            model.transform.SetParent(locator.modelBaseTransform);
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;

            // Renderers named innerbaton, aim and outerbaton keep their bundle shader. Every other
            // renderer is switched to the game's HGStandard shader.
            foreach (MeshRenderer renderer in model.GetComponentsInChildren<MeshRenderer>())
            {
                switch (renderer.name)
                {
                    case "innerbaton":
                        break;
                    case "aim":
                        break;
                    case "outerbaton":
                        break;
                    default:
                        renderer.material.shader = Load<Shader>("RoR2/Base/Shaders/HGStandard.shader");
                        break;

                }
            }

            droneBody.GetComponent<ModelLocator>().modelTransform = model.transform;

            CharacterBody body = droneBody.GetComponent<CharacterBody>();
            body.name = "XenoDroneBody";
            body.baseNameToken = "XENODRONE_NAME";
            body.portraitIcon = Assets.MainAssetBundle.LoadAsset<Sprite>("dronePortrait").texture;
            // The body flags make the drone immune to goo, executes, backstabs, overheat and void
            // death.
            body.bodyFlags = CharacterBody.BodyFlags.ImmuneToGoo | CharacterBody.BodyFlags.ImmuneToExecutes | CharacterBody.BodyFlags.HasBackstabImmunity | CharacterBody.BodyFlags.OverheatImmune | CharacterBody.BodyFlags.ImmuneToVoidDeath;


            // The primary skill is set up before the body is registered, so the registered prefab
            // already carries the scan skill.
            DronePrimarySetup(droneBody.GetComponent<SkillLocator>());

            ContentAddition.AddBody(droneBody);

            // Networked clone of the healing drone master. isHealer is turned off so the AI no
            // longer treats it as a healer.
            droneMaster = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Drones/Drone2Master.prefab"), "XenoDroneMaster", true);
            droneMaster.AddComponent<XenoDroneBehaviour>();

            droneMaster.GetComponent<BaseAI>().isHealer = false;

            // Drivers are picked by index from the order the prefab stores them, so at least nine
            // are needed. The array is captured first, which means the Destroy calls below don't
            // shift the indices used above.
            AISkillDriver[] drivers = droneMaster.GetComponents<AISkillDriver>();
            // Driver 1 is reused as ScanEnemy. It chases and aims at the current enemy, needs line
            // of sight and a ready skill, is never filtered by target health (an infinite health
            // fraction), and drives movement at an input scale of 150.
            AISkillDriver move = drivers[1];
            move.customName = "ScanEnemy";
            move.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            move.maxDistance = 0f;
            move.aimType = AISkillDriver.AimType.AtCurrentEnemy;
            move.maxTargetHealthFraction = float.PositiveInfinity;
            move.driverUpdateTimerOverride = -1f;
            move.requireSkillReady = true;
            move.selectionRequiresTargetLoS = true;
            move.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            move.moveInputScale = 150f;

            // Driver 6 becomes HoverEnemies, strafing around the current enemy with a 1-unit
            // distance band. Driver 7 is capped at 5 units.
            drivers[7].maxDistance = 5f;
            drivers[6].minDistance = 1f;
            drivers[6].maxDistance = 1f;
            drivers[6].customName = "HoverEnemies";
            drivers[6].maxTargetHealthFraction = float.PositiveInfinity;
            drivers[6].moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            drivers[6].movementType = AISkillDriver.MovementType.StrafeMovetarget;
            drivers[6].aimType = AISkillDriver.AimType.AtCurrentEnemy;
            drivers[6].moveInputScale = 1f;

            // Drivers 2, 3, 4, 5 and 8 are removed, so only drivers 0, 1, 6 and 7 keep steering
            // the drone.
            UnityEngine.Object.Destroy(drivers[2]);
            UnityEngine.Object.Destroy(drivers[3]);
            UnityEngine.Object.Destroy(drivers[4]);
            UnityEngine.Object.Destroy(drivers[5]);
            UnityEngine.Object.Destroy(drivers[8]);

            // Links the master to the custom body so spawning the master creates the scan drone
            // and not the stock healer.
            droneMaster.GetComponent<CharacterMaster>().bodyPrefab = droneBody;

            ContentAddition.AddMaster(droneMaster);
        }
 
        /// <summary>
        /// Builds a one-variant skill family with a DroneScanState skill on the "Weapon" state
        /// machine and assigns it to the drone's primary slot.
        /// </summary>
        internal static void DronePrimarySetup(SkillLocator skillLocator)
        {
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.activationState = new SerializableEntityStateType(typeof(DroneScanState));
            def.activationStateMachineName = "Weapon";
            // All stock, recharge and cost values are zero, so the skill keeps no charges and
            // spends none.
            def.baseMaxStock = 0;
            def.baseRechargeInterval = 0f;
            def.beginSkillCooldownOnSkillEnd = true;
            def.canceledFromSprinting = false;
            def.fullRestockOnAssign = true;
            def.interruptPriority = InterruptPriority.Any;
            def.isCombatSkill = true;
            def.mustKeyPress = true;
            def.cancelSprintingOnActivation = false;
            def.rechargeStock = 0;
            def.requiredStock = 0;
            def.stockToConsume = 0;
            def.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("secondary");
            def.skillDescriptionToken = "";
            def.skillName = "";
            def.skillNameToken = "";
            ContentAddition.AddSkillDef(def);

            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            // The family is written into the private _skillFamily field through reflection, and
            // then read back through the skillFamily property, so fam is the same object.
            family.variants = new SkillFamily.Variant[1];
            skillLocator.primary.SetFieldValue("_skillFamily", family);
            SkillFamily fam = skillLocator.primary.skillFamily;
            // The single variant slot is filled after assignment. The viewable node uses the
            // skill's empty name token.
            fam.variants[0] = new SkillFamily.Variant
            {
                skillDef = def,
                viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false)
            };

            ContentAddition.AddSkillFamily(fam);

        }
        /// <summary>
        /// Adds a TooltipProvider coloured with the character colour and returns it, so each sample
        /// slot can chain SetStrings onto it.
        /// </summary>
        static TooltipProvider AddPopup(GameObject g)
        {
            TooltipProvider provider = g.AddComponent<TooltipProvider>();
            provider.titleColor = MainPlugin.characterColor;
            return provider;
        }
    }
}
