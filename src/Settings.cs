/*
 * Holds scene-wide settings behind a static instance set in Awake, builds per-level socket timing
 * sequences, and wraps persisted values in static properties backed by Saves. GetSocketSequence
 * picks an algorithm set by level and lets FeedRandom or FeedStream append SocketPair entries
 * until a target count is reached, each drawing through its own RandomSeed. Coin-socket spawns and
 * lamp-purchase offers are paced by counters that callers step, and TryToSpawnCoinSocket and
 * StepBuyLampCounter roll only when their counter runs out. Several static properties read
 * instance, so a Settings must have woken first. Each persisted setter writes through Saves and
 * saves at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Settings : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; static members that dereference it need a Settings to have woken first.
    /// </summary>
    public static Settings instance;

    [System.Serializable]
    public class UnlockItem
    {
        public int      level;
        public Lamp     lamp;
        public int      cost;
    }

    public ColorScheme[]    schemes;
    /// <summary>
    /// Bounds for how many randomScheme reads pass before the scheme changes.
    /// </summary>
    public int              delayInChangeMin = 2;
    public int              delayInChangeMax = 4;
    public Lamp             defaultLamp;

    public Lamp[]           allLamps;
    public UnlockItem[]     unlockable;

    /// <summary>
    /// When zero or more, randomScheme returns this index on every read and skips the countdown.
    /// </summary>
    [HideInInspector]
    public int              forceSchemeID = -1;

    /// <summary>
    /// Reads of randomScheme left before a new scheme is drawn.
    /// </summary>
    int                     changeSchemeIn;
    /// <summary>
    /// Index randomScheme last returned; a new draw is steered away from it.
    /// </summary>
    int                     lastScheme;

    public bool             inputLocked;

    public int forceLampSelected = -1;

    
    /// <summary>
    /// Number of StepBuyLampCounter calls between offer rolls; the counter is reset to this when it
    /// runs out.
    /// </summary>
    public int buyLampSessionPlayed;

    [HideInInspector]
    public int curBuyLampSessionCounter;

    /// <summary>
    /// Wait assigned after a coin socket spawns; the two probabilities below are percentages
    /// compared with a roll from 0 to 100, the second one used once more than four coin sockets
    /// have spawned on the same level.
    /// </summary>
    public int coinSocketSessionPlayed;
    public float coinSocketProbability;
    public float coinSocketProbabilitySameLevel;

    /// <summary>
    /// Zero means the next TryToSpawnCoinSocket rolls; StepCoinSocketCounter counts it down.
    /// </summary>
    [HideInInspector]
    public int curCoinSessionCounter;

    /// <summary>
    /// Coin sockets spawned on levelCoinWasRequestedOn; reset when a request comes from another
    /// level.
    /// </summary>
    private int coinsOnLevel;

    /// <summary>
    /// Set by TryToSpawnCoinSocket for the hardcoded tutorial spawn; as a static field it is not
    /// persisted.
    /// </summary>
    public static bool coinsTutorialInProgress;

    /// <summary>
    /// Thresholds GetSocketSequence uses to choose the algorithm set: up to level 4 the starting
    /// set, up to 7 the continuing set, then streams.
    /// </summary>
    public static int tutorialLevels = 4;
    public static int tutorial2Levels = 7;
    public static int mediumLevels = 14;
    public static int hardLevels = 22;

    /// <summary>
    /// A SocketPair slower than fastSpeed counts as slow, and afterSlowDelay is added to a fast
    /// pair that follows a slow one.
    /// </summary>
    static float fastSpeed = 8.5f;
    static float slowSpeed = 7f;
    static float afterSlowDelay = 0.22f;
    static float startDelay = 0.3f;
    /// <summary>
    /// Candidate gaps; FeedRandom draws one per pair.
    /// </summary>
    static float[] delaysSlow = { 0.3f, 0.35f, 0.4f };
    static float[] delaysFast = { 0.3f, 0.35f, 0.4f };


    /// <summary>
    /// Each row is one scripted run for FeedStream: x is a pair's base delay and y the chance from
    /// 0 to 1 that it is fast, so y of 0 never gives a fast pair and 0.5 gives about half.
    /// </summary>
    static Vector2[][] streams = {

        new Vector2[] { new Vector2(0.6f, 0.5f), new Vector2(0.25f, 0.5f), new Vector2(0.25f, 0.5f), new Vector2(0.35f, 0.5f), new Vector2(0.35f, 0.5f), new Vector2(0.35f, 0.5f), new Vector2(0.25f, 0.5f), new Vector2(0.25f, 0.5f) },
        new Vector2[] {        new Vector2(0.6f, 0),    new Vector2(0.25f, 0),    new Vector2(0.25f, 0), new Vector2(0.25f, 0.0f)    
        },    
        new Vector2[] {        new Vector2(0.6f, 1),    new Vector2(0.25f, 1),    new Vector2(0.25f, 1), new Vector2(0.25f, 1.0f)   
        },    
        new Vector2[] {        new Vector2(0.6f, 1),    new Vector2(0.25f, 1),    new Vector2(0.25f, 1),  new Vector2(0.25f, 1.0f), new Vector2(0.25f, 1.0f)    
        }, 
         new Vector2[] {       new Vector2(0.6f, 0.5f), new Vector2(0.25f, 0.5f), new Vector2(0.25f, 0.5f),  new Vector2(0.25f, 0.5f), new Vector2(0.25f, 0.5f)    
        }, 
        new Vector2[] { new Vector2(0.6f, 0.5f), new Vector2(0.25f, 0.5f), new Vector2(0.3f, 0.5f), new Vector2(0.35f, 0.5f), new Vector2(0.35f, 0.5f), new Vector2(0.3f, 0.5f), new Vector2(0.25f, 0.5f) },
        new Vector2[] { new Vector2(0.6f, 0.5f), new Vector2(0.25f, 0.5f), new Vector2(0.35f, 0.5f), new Vector2(0.25f, 0.5f), new Vector2(0.25f, 0.5f), new Vector2(0.35f, 0.5f), new Vector2(0.25f, 0.5f) },
    };

    static float[][] streamDownDelays = {
        new float[] { 0.6f, 0.35f, 0.35f, 0.25f, 0.25f, 0.4f, 0.3f, 0.25f },
    };

    static float[][] streamUpDownDelays = {
        new float[] { 0.6f, 0.3f, 0.4f, 0.5f, 0.4f, 0.3f },
    };

    static float[][] streamDownUpDelays = {
        new float[] { 0.6f, 0.4f, 0.3f, 0.5f, 0.3f, 0.4f },
    };

   
    /// <summary>
    /// One socket to spawn, carrying a travel speed and a delay.
    /// </summary>
    public class SocketPair
    {
        public float delay;
        public float speed;

        /// <summary>
        /// Arguments come in speed, delay order, the reverse of the field order.
        /// </summary>
        public SocketPair(float s, float d)
        {
            delay = d;
            speed = s;
        }

        /// <summary>
        /// True for any speed under fastSpeed, so slowSpeed pairs are slow and fastSpeed pairs are
        /// not.
        /// </summary>
        public bool slow
        {
            get
            {
                return speed < fastSpeed;
            }
        }
    }

    /// <summary>
    /// Base for generators that append SocketPairs to a shared list; the base Feed adds nothing.
    /// </summary>
    public class FeedAlgo
    {
        public virtual void Feed(List<SocketPair> seq)
        {
        }
    }

    public class FeedRandom : FeedAlgo
    {
        int         randomCountMin;
        int         randomCountMax;
        float       fastProbability;
        RandomSeed  speedRandom = new RandomSeed(); 
        RandomSeed  delayRandom = new RandomSeed(); 

        public FeedRandom(int countMin, int countMax, float fastProbability)
        {
            this.randomCountMin = countMin;
            this.randomCountMax = countMax;
            this.fastProbability = fastProbability;
        }

        public override void Feed(List<SocketPair> seq)
        {
            // Unity's int Range excludes the max, so (1, 1) gives 1 pair per call and (2, 3) gives
            // 2.
            var randomCount = Random.Range(randomCountMin, randomCountMax);

            // Only the first pair of each call gets startDelay (0.3) added to its gap.
            for (var i = 0; i < randomCount; ++i)
                FeedOn(seq, (i == 0) ? Settings.startDelay : 0);
        }

        void FeedOn(List<SocketPair> seq, float extraDelay)
        {
            // The last pair already in seq, which may come from an earlier call, decides whether a
            // fast pair needs the extra gap.
            bool lastSlow = seq.Count > 0 ? seq[seq.Count - 1].slow : false;
            // With fastProbability 0 every pair is slow, since value is never below 0.
            var fast = speedRandom.value < fastProbability;

            if (fast)
            {
                // Example: a fast pair first in its call, after a slow one, drawing 0.35 gets 0.3
                // + 0.35 + 0.22 = 0.87.
                var delay = extraDelay + delaysFast[delayRandom.Range(0, delaysFast.Length)];

                if (lastSlow) delay += Settings.afterSlowDelay;

                seq.Add(new SocketPair(fastSpeed, delay));
            }
            else
            {
                // Slow pairs never get afterSlowDelay, whatever came before.
                var delay = extraDelay + delaysSlow[delayRandom.Range(0, delaysSlow.Length)];

                seq.Add(new SocketPair(slowSpeed, delay));
            }
        }
    }

    /// <summary>
    /// Appends one whole scripted row from its table per call.
    /// </summary>
    public class FeedStream : FeedAlgo
    {
        Vector2[][]     streamDelays;
        RandomSeed      speedRandom = new RandomSeed();
        RandomSeed      otherRandom = new RandomSeed();
        float           delayMult = 1;

        public FeedStream(Vector2[][] streamDelays, float delayMult)
        {
            this.streamDelays = streamDelays;
            this.delayMult = delayMult;
        }

        public override void Feed(List<SocketPair> seq)
        {
            // One row is picked at random and all of it is appended, so a call can overshoot the
            // target that GetSocketSequence later trims.
            var stream = streamDelays[otherRandom.Range(0, streamDelays.Length)];
            for (var i = 0; i < stream.Length; ++i)
            {
                var fast = speedRandom.value < stream[i].y;
                var lastSlow = seq.Count > 0 ? seq[seq.Count - 1].slow : false;
                // The first delay of a row is used as is and later ones are scaled. Example with
                // delayMult 1.2: row {0.6, 0.25, 0.35} gives 0.6, 0.3, 0.42, plus 0.22 on any fast
                // pair following a slow one.
                var k = (i == 0) ? 1.0f : delayMult;
                var extraDelay = (fast && lastSlow) ? Settings.afterSlowDelay : 0;

                seq.Add(new SocketPair(fast ? fastSpeed : slowSpeed, stream[i].x * k + extraDelay));
            }
        }
    }

    /// <summary>
    /// Built once on the first GetSocketSequence call and kept for the rest of the run; each
    /// FeedAlgoSequence runs its algorithms in order against the same list.
    /// </summary>
    static List<FeedAlgoSequence> algoSeqs  = null;
    static List<FeedAlgoSequence> startingAlgoSeq  = null;
    static List<FeedAlgoSequence> continueAlgoSeq  = null;
    /// <summary>
    /// Chooses which FeedAlgoSequence runs next.
    /// </summary>
    static RandomSeed algoRandom;

    public static SocketPair[] GetSocketSequence(int level)
    {
        if (algoSeqs == null)
        {
            algoRandom = new RandomSeed();

            algoSeqs = new List<FeedAlgoSequence>();
            startingAlgoSeq = new List<FeedAlgoSequence>();
            continueAlgoSeq = new List<FeedAlgoSequence>();

            var seq1 = new FeedAlgoSequence();
            seq1.algoSequence.Add(new FeedRandom(1, 1, 0));
            startingAlgoSeq.Add(seq1);

            seq1 = new FeedAlgoSequence();
            seq1.algoSequence.Add(new FeedRandom(2, 3, 0.5f));
            continueAlgoSeq.Add(seq1);

            seq1 = new FeedAlgoSequence();
            seq1.algoSequence.Add(new FeedStream(streams, 1.2f));
            algoSeqs.Add(seq1);
        }

        var useSeq = algoSeqs;

        // Levels 1 to 4 use single slow pairs, 5 to 7 batches of two mixed-speed pairs, and later
        // levels the stream rows.
        if (level <= tutorialLevels)
            useSeq = startingAlgoSeq;
        else if (level <= tutorial2Levels)
            useSeq = continueAlgoSeq;

        // Target count is level * 2 + 10, e.g. level 3 gives 16 pairs and level 8 gives 26; level
        // must be above -5 so at least one pair exists for seq[0].
        level *= 2;
        level += 10;

        var seq = new List<SocketPair>(level);

        // Whole batches are appended until the target is met, so the list can overshoot by less
        // than one batch before the trim below.
        while (seq.Count < level)
        {
            var algo = useSeq[algoRandom.Range(0, useSeq.Count)];

            foreach (var s in algo.algoSequence)
                s.Feed(seq);
        }

        if (seq.Count > level)
            seq.RemoveRange(level, seq.Count - level);

        // The first socket of a level always gets 0.1, whatever delay its algorithm gave it.
        seq[0].delay = 0.1f;                

        return seq.ToArray();
    }

    /// <summary>
    /// Restores its own saved seed into Unity's global Random before each draw and stores
    /// Random.seed back afterwards, so its next draw continues from that stored value; the global
    /// Random is left set from this instance.
    /// </summary>
    class RandomSeed
    {
        int seed;

        public RandomSeed()
        {
            seed = (int)(Time.realtimeSinceStartup * 1000);
        }

        public float value
        {
            get
            {
                Random.seed = seed;
                var t = Random.value;
                seed = Random.seed;
                return t;
            }
        }

        public float Range(float min, float max)
        {
            Random.seed = seed;
            var t = Random.Range(min, max);
            seed = Random.seed;
            return t;            
        }

        /// <summary>
        /// The int overload excludes max, which callers indexing with Range(0, Length) rely on.
        /// </summary>
        public int Range(int min, int max)
        {
            Random.seed = seed;
            var t = Random.Range(min, max);
            seed = Random.seed;
            return t;
        }
    }

    class FeedAlgoSequence
    {
        public List<FeedAlgo> algoSequence = new List<FeedAlgo>();
    }

    /// <summary>
    /// Before firstCoinLevel this never spawns; otherwise it rolls only when the counter is zero,
    /// and when no roll spawns it falls through to the one-time tutorial check.
    /// </summary>
    public bool TryToSpawnCoinSocket(Director dir)
    {
        if (level < firstCoinLevel) return false;

        if (curCoinSessionCounter == 0)
        {
            var rand = Random.Range(0f, 100f);

            float probability;

            // On the same level as the last roll, more than four coin sockets switch to the
            // same-level probability; a new level resets the tally.
            if (level == levelCoinWasRequestedOn)
                probability = (coinsOnLevel > 4) ? coinSocketProbabilitySameLevel : coinSocketProbability;
            else
            {
                probability = coinSocketProbability;

                levelCoinWasRequestedOn = level;
                coinsOnLevel = 0;
            }

            // Example: probability 30 with a roll of 12.5 spawns, a roll of 47 does not. On a miss
            // the next roll waits 4 steps if the level has had more than four coin sockets, else
            // 1; levelCoinWasRequestedOn equals level at that point, so only the tally decides.
            if (rand < probability)
            { 
                curCoinSessionCounter = coinSocketSessionPlayed;

                coinsOnLevel++;

                return true;
            }
            else
                if (level == levelCoinWasRequestedOn && coinsOnLevel > 4)
                    curCoinSessionCounter = 4;
                else
                    curCoinSessionCounter = 1;
        }

        // hardodded for tutorial
        if (!Settings.coinsTutorialInProgress && !Settings.coinsTutorialCompleted && level == firstCoinLevel)
        { 
            // The tutorial spawn is held back while any coin socket is already in dir.sockets;
            // null slots are skipped.
            foreach (var s in dir.sockets)
                if (s != null && s.coinSocket)
                    return false;

            // Setting the flag stops this block from firing again while it stays set, and the next
            // roll waits firstCoinLevel + 2 = 7 steps.
            Settings.coinsTutorialInProgress = true;

            curCoinSessionCounter = firstCoinLevel + 2;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Counts toward zero without going below it; each call brings the next TryToSpawnCoinSocket
    /// roll one step closer.
    /// </summary>
    public void StepCoinSocketCounter()
    { 
        if (curCoinSessionCounter > 0)
            curCoinSessionCounter--;
    }

    /// <summary>
    /// Returns whether a lamp purchase offer should appear.
    /// </summary>
    public bool StepBuyLampCounter()
    {    
        if (level < firstCoinLevel) return false;

        if (curBuyLampSessionCounter > 0)
            curBuyLampSessionCounter--;

        // Rolls when the counter runs out, or on every call while enoughCoins is still false.
        if (curBuyLampSessionCounter <= 0 || !enoughCoins)
        {
            curBuyLampSessionCounter = buyLampSessionPlayed;

            // Until the player first holds lampUnlockSaleCost coins this only watches for that
            // moment; it then sets the saved flag and offers once.
            if (!enoughCoins)
            { 
                if (coins >= lampUnlockSaleCost)
                {
                    enoughCoins = true;
                    return true;
                }       
            }
            else
            {        
                // One draw serves three disjoint coin ranges when sale cost is at most full cost:
                // short but one video reward would cover the sale price, 30%; can pay the sale but
                // not full price, 30%; can pay full price, 20%. With defaults, 85 coins fall in
                // the first since 85 + 20 >= 100.
                var rand = Random.value;

                if (rand < 0.3f && coins < lampUnlockSaleCost && coins + videoCoinReward >= lampUnlockSaleCost)
                    return true;

                if (rand < 0.3f && coins >= lampUnlockSaleCost && coins < lampUnlockCost)
                    return true;

                if (rand < 0.2f && coins >= lampUnlockCost)
                    return true;
            }

        }

        return false;
    }

    /// <summary>
    /// Prices in coins; Awake switches the sale price to lampUnlockSaleCostWhenFirstUnlocked once
    /// more than one lamp is unlocked.
    /// </summary>
    public int lampUnlockCost = 200;
    public int lampUnlockSaleCost = 100;
    public int lampUnlockSaleCostWhenFirstUnlocked = 160;

    public int videoCoinReward = 20;

    public float socketSpeedMultiplier = 1f;
    public float socketDelayMultiplier = 1f;
    public float socketSpeedMultiplierHard = 1f;
    public float socketDelayMultiplierHard = 1f;

    /// <summary>
    /// Clears inputLocked after delay seconds; each call starts its own timer, so the earliest one
    /// to finish unlocks.
    /// </summary>
    public void UnlockInput(float delay)
    {
        StartCoroutine(UnlockInputImpl(delay));
    }

    public IEnumerator UnlockInputImpl(float delay)
    {
        yield return new WaitForSeconds(delay);

        inputLocked = false;
    }

    /// <summary>
    /// Locking while already locked starts no new timer, so the pending unlock keeps its original
    /// time.
    /// </summary>
    public void TryToLockInput(float delay)
    {
        if (!inputLocked)
        {
            inputLocked = true;
            UnlockInput(delay);
        }
    }

    void Awake()
    {
        instance = this;

        Application.targetFrameRate = 60;
        // Saves must be loaded before unlockedLamps is read below.
        Saves.Load();

        // Int Range excludes the max, so the defaults give 2 or 3 reads before the first change.
        changeSchemeIn = Random.Range(delayInChangeMin, delayInChangeMax);

        curBuyLampSessionCounter = buyLampSessionPlayed;
        curCoinSessionCounter = coinSocketSessionPlayed;

        // Only the default lamp means length 1; any further unlock switches to the higher sale
        // price.
        if (unlockedLamps.Length > 1) lampUnlockSaleCost = lampUnlockSaleCostWhenFirstUnlocked;
    }

    IEnumerator DestroyDelayedImpl(float delay, GameObject obj)
    {
        yield return new WaitForSeconds(delay);

        Destroy(obj); 
    }

    /// <summary>
    /// Runs the wait as a coroutine on the Settings instance rather than on obj.
    /// </summary>
    public static void DestroyDelayed(float delay, GameObject obj)
    {
        instance.StartCoroutine(instance.DestroyDelayedImpl(delay, obj));
    }

    /// <summary>
    /// A missing key defaults to false; the getter writes that default without calling Saves.Save.
    /// </summary>
    public static bool enoughCoins
    {
        get
        {
            if (!Saves.Contains("enoughCoins"))
                Saves.SetBool("enoughCoins", false);

            return Saves.GetBool("enoughCoins");
        }

        set
        {
            Saves.SetBool("enoughCoins", value);
            Saves.Save();
        }
    }

    public int testLevel = -1;

    public int defaultCoinsCount = 100;

    /// <summary>
    /// A missing key starts at defaultCoinsCount (100 by default), written without a Save; the
    /// setter saves at once.
    /// </summary>
    public static int coins
    {
        get
        {
            if (!Saves.Contains("coins"))
                Saves.SetInt("coins", instance.defaultCoinsCount);

            return Saves.GetInt("coins");
        }

        set
        {
            Saves.SetInt("coins", value);
            Saves.Save();
        }
    }

    /// <summary>
    /// Any positive testLevel makes this and tutorialCompleted read true without consulting Saves.
    /// </summary>
    public static bool firstTurnCompleted
    {
        get
        {
            return 
                instance.testLevel > 0
                ? true 
                : Saves.GetBool("firstturn");
        }

        set
        {
            Saves.SetBool("firstturn", value);
            Saves.Save();
        }
    }

    public static bool tutorialCompleted
    {
        get
        {
            return 
                instance.testLevel > 0
                ? true
                : Saves.GetBool("tutordone");
        }

        set
        {
            Saves.SetBool("tutordone", value);
            Saves.Save();
        }
    }

    /// <summary>
    /// Together with coinsTutorialInProgress it gates the hardcoded coin tutorial in
    /// TryToSpawnCoinSocket.
    /// </summary>
    public static bool coinsTutorialCompleted
    {
        get
        {
            return Saves.GetBool("coinstutordone");
        }

        set
        {
            Saves.SetBool("coinstutordone", value);
            Saves.Save();
        }
    }

    /// <summary>
    /// A missing key is written as false and saved before returning it; rated does the same.
    /// </summary>
    public static bool adsDisabled
    {
        get
        {

            if (!Saves.Contains("ads"))
            {
                Saves.SetBool("ads", false);
                Saves.Save();
                return false;
            }

            return Saves.GetBool("ads");
        }

        set
        {
            Saves.SetBool("ads", value);
            Saves.Save();
        }
    }

    public static bool rated
    {
        get
        {
            if (!Saves.Contains("rated"))
            {
                Saves.SetBool("rated", false);
                Saves.Save();
                return false;
            }

            return Saves.GetBool("rated");
        }

        set
        {
            Saves.SetBool("rated", value);
            Saves.Save();
        }
    }

    /// <summary>
    /// Unlike ads and rated, a missing key defaults to true.
    /// </summary>
    public static bool soundsEnabled
    {
        get
        {
            if (!Saves.Contains("sounds"))
            {
                Saves.SetBool("sounds", true);
                Saves.Save();
                return true;
            }

            return Saves.GetBool("sounds");
        }

        set
        {
            Saves.SetBool("sounds", value);
            Saves.Save();
        }
    }

    /// <summary>
    /// Lamps are identified by GameObject name; a missing key stores and saves the default lamp's
    /// name.
    /// </summary>
    public static string selectedLamp
    {
        get
        {
            if (!Saves.Contains("slctdlmp"))
            {
                Saves.SetString("slctdlmp", instance.defaultLamp.gameObject.name);
                Saves.Save();
                return instance.defaultLamp.gameObject.name;
            }

            return Saves.GetString("slctdlmp");
        }

        set
        {
            Saves.SetString("slctdlmp", value);
            Saves.Save();
        }
    }

    /// <summary>
    /// Appends without checking for an existing entry and saves through the unlockedLamps setter.
    /// </summary>
    public static void UnlockLamp(string name)
    {
        var ls = new List<string>(unlockedLamps);
        ls.Add(name);
        unlockedLamps = ls.ToArray();
    }

    /// <summary>
    /// Matches on the poster object's name, not the lamp's; null when none match.
    /// </summary>
    public static Lamp GetLampByPoster(string name)
    {
        foreach (var l in instance.allLamps)
            if (l.poster.name == name)
                return l;

        return null;
    }

    public static Lamp GetLamp(string name)
    {
        foreach (var l in instance.allLamps)
            if (l.gameObject.name == name)
                return l;

        return null;
    }

    /// <summary>
    /// True only for the lamp at index 1, as UnlockForFollow is for index 2, so allLamps needs at
    /// least three entries. Component.name is the GameObject name, so these compare the same names
    /// as GetLamp.
    /// </summary>
    public static bool UnlockForLike(string name)
    {
        return instance.allLamps[1].name == name;
    }

    public static bool UnlockForFollow(string name)
    {
        return instance.allLamps[2].name == name;
    }

    public static bool IsUnlocked(string name)
    {
        foreach(var s in unlockedLamps)
            if (s == name) return true;

        return false;
    }

    /// <summary>
    /// Excludes unlocked lamps and the lamps at indexes 1 and 2; the list size is only a capacity
    /// hint.
    /// </summary>
    public static Lamp[] GetLockedLamps()
    {
        var l = new List<Lamp>(instance.allLamps.Length - unlockedLamps.Length);

        foreach (var s in instance.allLamps)
            if (!IsUnlocked(s.name) && !UnlockForFollow(s.name) && !UnlockForLike(s.name))
                l.Add(s);

        return l.ToArray();
    }

    /// <summary>
    /// An entry is null for any saved name that no lamp in allLamps carries.
    /// </summary>
    public static Lamp[] GetUnlockedLamps()
    {
        var u = unlockedLamps;
        var l = new List<Lamp>(u.Length);

        foreach (var s in u)
            l.Add(GetLamp(s));

        return l.ToArray();
    }

    /// <summary>
    /// A missing key starts as just the default lamp's name and is saved at once.
    /// </summary>
    public static string[] unlockedLamps
    {
        get
        {
            if (!Saves.Contains("unlcklmps"))
            {
                var a = new string[1];
                a[0] = instance.defaultLamp.gameObject.name;
                Saves.SetStrings("unlcklmps", a);
                Saves.Save();

                return a;
            }

            return Saves.GetStrings("unlcklmps");
        }

        set
        {
            Saves.SetStrings("unlcklmps", value);
            Saves.Save();
        }
    }

    /// <summary>
    /// Each read counts down; when the countdown ends a new scheme is chosen that is always
    /// different from the last one, provided there are at least two schemes. A location chosen in
    /// the settings (forceSchemeID) is returned every time instead.
    /// </summary>
    public static ColorScheme randomScheme
    {
        get
        {
            if (instance.forceSchemeID >= 0)
                return instance.schemes[instance.lastScheme = instance.forceSchemeID];

            // The countdown runs on every read, so how often the scheme changes depends on how
            // often callers read it.
            instance.changeSchemeIn--;
            if (instance.changeSchemeIn <= 0)
            {
                instance.changeSchemeIn = Random.Range(instance.delayInChangeMin, instance.delayInChangeMax);

                // Example with 3 schemes and lastScheme 1: a draw of 4 gives 1, which clashes and
                // moves to 2; a draw of 5 gives 2 and stands. With one scheme both give 0.
                var s = Random.Range(0, 20000) % instance.schemes.Length;
                instance.lastScheme = s != instance.lastScheme ? s : (s + 1) % instance.schemes.Length;
            }

            return instance.schemes[instance.lastScheme];
        }
    }

    /// <summary>
    /// Fixed at 5; coin sockets, the coin tutorial and lamp offers start on this level.
    /// </summary>
    public static int firstCoinLevel
    { 
        get
        {
            return 5;
        }
    }

    public static int level
    {
        get
        {
            // A positive testLevel overrides the saved level.
            if (instance.testLevel > 0)
                return instance.testLevel;

            // A stored 0 becomes 1 in memory without a Save, so play starts at level 1.
            if (Saves.GetInt("actlvl") == 0)
                Saves.SetInt("actlvl", 1);

            return Saves.GetInt("actlvl");
        }

        // Saves immediately, then notifies ColorScheme.
        set
        {
            Saves.SetInt("actlvl", value);
            Saves.Save(); 
            ColorScheme.OnLevelSaved();
        }
    }

    /// <summary>
    /// -1 matches no level, so the first roll always takes the new-level branch.
    /// </summary>
    int levelCoinWasRequestedOn = -1;
}
