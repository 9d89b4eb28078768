/*
 * A bank asset of feedback references for block mechanics, plus a per-material table. When
 * enabled, after base setup, it builds a dictionary that maps every eMaterial value to an audio
 * node. Custom entries are added first, then the default audio fills any value left over. The
 * material indexer returns one shared shallow copy of the default feedback, with its audio swapped
 * for the requested material. Callers therefore get the same object on every lookup, and its audio
 * reflects the latest lookup.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockFeedbackBank : FeedbackBank
{
    /// <summary>
    /// Maps each eMaterial to an audio node and serves the default feedback carrying that audio.
    /// </summary>
    [System.Serializable]
    public class FeedbackMaterialMap
    {
        [System.Serializable]
        public class FeedbackMaterial
        {
            public eMaterial material;
            public AudioNodesBase audioOneshot;
        }
        /// <summary>
        /// Required template. If it is null, BuildMap logs an error and returns before building
        /// materialsSounds, so the indexers cannot be used.
        /// </summary>
        public FeedbackOneshot defaultFeedback;
        [HideInInspector]
        public FeedbackOneshot defaultFeedbackClone;
        public AudioNodesBase defaultAudioOneshot;
        [HideInInspector][SerializeField]
        public List<FeedbackMaterial> customMaterials;
        public float delayBetweenTwoSounds = 0.01f;
        /// <summary>
        /// Stays null until BuildMap runs; after a successful build it holds one key per eMaterial
        /// value.
        /// </summary>
        public Dictionary<eMaterial, AudioNodesBase> materialsSounds;

        /// <summary>
        /// Call before any indexer use. It copies the template, applies overrides, then gives every
        /// remaining enum value the default audio. The scriptable argument only names the asset in
        /// the error log.
        /// </summary>
        public void BuildMap(BaseScriptableObject scriptable) 
        {
            if (defaultFeedback == null)
            {
                Debug.LogError("Missing a default feedback in " + scriptable.name + "asset", scriptable);
                return;
            }
            defaultFeedbackClone = defaultFeedback.ShallowCopy();
            // The dictionary is sized to the number of enum values, since it ends up with exactly
            // one key per value.
            eMaterial[] values = (eMaterial[])System.Enum.GetValues(typeof(eMaterial));
            int size = values.Length;   
            materialsSounds = new Dictionary<eMaterial, AudioNodesBase>(size);

            foreach (FeedbackMaterial mat in customMaterials)
            {
                materialsSounds[mat.material] = mat.audioOneshot;
            }

            // This fill step makes every defined eMaterial a key, so the enum indexer never
            // misses. A filled entry may still be null if defaultAudioOneshot is unset.
            for (int i = 0; i < values .Length; i++)
            {
                if (!materialsSounds.ContainsKey(values[i]))
                {
                    materialsSounds[values[i]] = defaultAudioOneshot;
                }
            }
        }

        /// <summary>
        /// Each call overwrites the audio on the single shared clone. For example, this[a] then
        /// this[b] returns the same object twice, now carrying b's audio, so a caller must use the
        /// result before the next lookup.
        /// </summary>
        public FeedbackOneshot this[eMaterial _material]
        {
            get
            {
                defaultFeedbackClone.audio = materialsSounds[_material];
                return defaultFeedbackClone;
            }
        }
        /// <summary>
        /// Casts the int straight to eMaterial. An int that matches no defined value is not a key,
        /// and the dictionary lookup throws KeyNotFoundException.
        /// </summary>
        public FeedbackOneshot this[int _material] { get { return this[(eMaterial)_material]; } }
        
    }

    public FeedbackLoop laserOrigin;
	
    public FeedbackOneshot laserBlockPassThrough;
    public FeedbackLoop elecOrigin;
    public FeedbackOneshot elecBlockPassThrough;

    public FeedbackLoop cleanerOrigin;
    public FeedbackOneshot cleanerBlockConsume;
    public FeedbackOneshot cleanerInventoryClean;
    public FeedbackOneshot cleanerInventoryAlreadyClean;
    public FeedbackLoop cleanerOnPlayer;
	
    public FeedbackOneshot slimeDeath;

    public FeedbackOneshot switchOn;
    public FeedbackOneshot switchOff;
    public FeedbackOneshot switchGhostOn;
    public FeedbackOneshot switchGhostFull;
    public FeedbackOneshot switchGhostEmpty;

    public FeedbackOneshot doorOpen;
    public FeedbackOneshot doorClose;

    public FeedbackOneshot blockStick;

    public FeedbackOneshot tntExplosion;
    public FeedbackLoop tntBip;

    public FeedbackOneshot fireWoodStart;
    public FeedbackOneshot fireWoodEnd;

    public FeedbackOneshot sandToGlass;

    public FeedbackOneshot pipeIn;
    public FeedbackOneshot pipeOut;
    public FeedbackOneshot pipeTransition;

    public FeedbackOneshot canonShieldDisapear;
    public FeedbackOneshot canonFocusOn;//casSpecial
    public FeedbackOneshot canonRotate;
    public FeedbackOneshot canonStartAttract;
    public FeedbackLoop canonDirectionActivated;

    public FeedbackOneshot blockElectrified;

    public FeedbackLoop blockFanLoop;

    public FeedbackOneshot waterGroundIn;
    public FeedbackOneshot waterGroundOut;
    public FeedbackOneshot waterGroundSplash;

    public FeedbackOneshot slimeGroundIn;
    public FeedbackOneshot slimeGroundOut;
    public FeedbackOneshot slimeGroundSplash;

    public FeedbackOneshot defaultBlockContactSplash;

    public FeedbackOneshot cloudExplode;

    public FeedbackLoop switchLink;
    public FeedbackOneshot switchLinkEnd;
    public SwitchLinkMaterialTable switchLinkMaterialTable;

    public FeedbackLoop bigMamaSleep;
    public FeedbackOneshot bigMamaShrink;
    public FeedbackOneshot bigMamaBlockContact;
    public FeedbackOneshot bigMamaHit1;
    public FeedbackOneshot bigMamaHit2;
    public FeedbackOneshot bigMamaHit3;

    public FeedbackLoop goldenChimes;

    public FeedbackOneshot startingVortexGrab;
    
    public FeedbackLoop endingVortexLoop;
    public FeedbackOneshot endingVortexGrab;
    //Manual breaking, oneshot composed of ball splash and breaking noise
    public FeedbackOneshot manualBreakStep1;
    public FeedbackOneshot manualBreakStep2;

    //collector
    public FeedbackOneshot collectorAddBlock;
    public FeedbackOneshot collectorAllBlocks;

    public FeedbackLoop blockElectrifying;
    public FeedbackLoop blockFiring;
    public FeedbackLoop magnetAttract;
    public FeedbackLoop blockMagnetAttracted;

    public FeedbackOneshot slimeStartMove;
    public FeedbackLoop slimeFall;
    public FeedbackOneshot slimeLand;

    public FeedbackLoop slimeElectrifying;
    public FeedbackLoop slimeFiring;

    public FeedbackOneshot pipeOn;
    public FeedbackOneshot pipeOff;

    public FeedbackOneshot portalPsyShrink;
    public FeedbackOneshot portalPsyWorking;
    public FeedbackOneshot portalSlimeShrink;
    public FeedbackOneshot portalSlimeWorking;
    public FeedbackOneshot portalBlockShrink;
    public FeedbackOneshot portalBlockWorking;

    public FeedbackLoop iceTrail;
    public FeedbackLoop iceSlimeContactTrail;
    public FeedbackLoop iceIdleTrail;

    public FeedbackOneshot disappearInWater;
    public FeedbackOneshot disappearInSlime;

    public FeedbackOneshot slimeRecyclerStartAttract;
    public FeedbackOneshot slimeRecyclerAbsord;
    public FeedbackOneshot slimeRecyclerReject;
    public FeedbackLoop slimeRecyclerWorking;

    public FeedbackOneshot proximitySwitchOnParticle;
    public FeedbackOneshot proximitySwitchMove;

    public FeedbackOneshot iceToCloud;

    public FeedbackOneshot blockGrabHint;

    public bool AllowMultiplePlaySameFrame;
    public enum LoopEnum
    {
        laserOrigin = 0,
        laserTarget = 1,
        switchOn = 2,
        switchOff = 3,
        doorOpen = 4,
        doorClose = 5,
        slimeDeath = 6,
        materials = 7,
    }
    public FeedbackMaterialMap materials;

    /// <summary>
    /// Base setup runs first, then the material map is built, passing this asset so a missing
    /// default can be reported against it.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        materials.BuildMap(this);
    }
}
