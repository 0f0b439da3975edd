/*
 * Keeps running game statistics: six rolling per-day totals, lifetime building counts per building
 * identifier, a few counters, and the last times of feeding, petting, healing and detox. Callers
 * add timestamped amounts to the TimedStatList fields. Statistics.Update refreshes their Sum and
 * Mean about twice a second, dropping entries older than each list's duration. RingBufferStat is a
 * fixed-size alternative that keeps the newest entries in a circular array; here it is only used
 * to skip old save data. Init must run before Update or Load, because it creates the lists and the
 * dictionary those methods fill.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[Serializable]
public class Statistics
{
    /// <summary>
    /// Base for the two list types; Sum and Mean are only set by the subclasses' add, update, reset
    /// and load methods.
    /// </summary>
    public abstract class StatList
    {
        public float Mean { get; protected set; }

        public float Sum { get; protected set; }

        protected StatList()
        {
        }
    }

    public class TimedStatList : StatList
    {
        /// <summary>
        /// Fraction of the duration used both as the wait between decay steps of the carried-over
        /// sum and as the divisor for the size of each step.
        /// </summary>
        private const float _reduceFactor = 0.1f;

        public int Count => Data.Count;

        /// <summary>
        /// Window length, in the same units as world.Time.Time; Update drops entries older than
        /// this.
        /// </summary>
        private int _duration;
        
        /// <summary>
        /// Entries added since the last reset or load; each one counts toward Sum until it ages
        /// out.
        /// </summary>
        private List<AmountTimeStat> Data;
        /// <summary>
        /// Scratch list reused across updates, so that expired entries are removed after the
        /// summing loop rather than while it indexes through Data.
        /// </summary>
        private List<AmountTimeStat> _toRemove;
        /// <summary>
        /// Sum carried over from a reset or load, when no per-entry data exists; Update decays it
        /// toward zero.
        /// </summary>
        private float _lastSaveSum;
        /// <summary>
        /// World time at which the next decay step is allowed; zero lets the first Update after a
        /// reset or load decay at once.
        /// </summary>
        private double _lastResetTime;
        /// <summary>
        /// Amount removed from the carried-over sum per step, at least 1. For example, duration 600
        /// and sum 120 give 120 / (600 * 0.1) = 2 every 60 time units, so the carried sum is gone
        /// after 60 steps.
        /// </summary>
        private float _reduce;
        
        /// <summary>
        /// Drops all entries and starts a carried-over sum that decays like a loaded one; Sum
        /// itself is only recomputed by the next Update.
        /// </summary>
        public void Reset(float sum, float newMean)
        {
            Data.Clear();
            Mean = newMean;
            _lastSaveSum = sum;
            _lastResetTime = 0;
            _reduce = _duration > 0 ? Mathf.Max(sum / (_duration * _reduceFactor), 1f) : 1f;
        }
        /// <summary>
        /// Entries keep the int or float form they were added with; Update reads whichever field
        /// UseFloat marks.
        /// </summary>
        public void Add(int value, double time) => Data.Add(new AmountTimeStat(value, time));
        public void Add(float value, double time) => Data.Add(new AmountTimeStat(value, time));
        
        public TimedStatList(int duration)
        {
            _duration = duration;
            Data = new List<AmountTimeStat>();
            _toRemove = new List<AmountTimeStat>();
        }

        /// <summary>
        /// Only duration, Mean and Sum are saved, not the individual entries, so Read turns the
        /// saved Sum into a carried-over sum.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(_duration);
            writer.Write(Mean);
            writer.Write(Sum);
        }
        
        /// <summary>
        /// Must mirror Write: an int duration, then two floats. The version parameter is not read
        /// here.
        /// </summary>
        public void Read(BinaryReader reader, uint version)
        {
            _duration = reader.ReadInt32();
            Data = new List<AmountTimeStat>();
            Mean = reader.ReadSingle();
            Sum = reader.ReadSingle();
            _lastSaveSum = Sum;
            _lastResetTime = 0d;
            _reduce = _duration > 0 ? Mathf.Max(Sum / (_duration * _reduceFactor), 1f) : 1f;
        }

        /// <summary>
        /// Recomputes Sum as the carried-over sum plus all entries younger than the duration, steps
        /// the decay, then sets Mean and prunes expired entries.
        /// </summary>
        public void Update(World world)
        {
            float NewSum = 0;
            for (int i = 0; i < Data.Count; i++)
            {
                AmountTimeStat stat = Data[i];
                // An entry stays valid while its time plus the duration is still later than now;
                // at exactly the boundary it expires.
                if (stat.Time + _duration > world.Time.Time)
                {
                    // valid stat
                    float amount = stat.UseFloat ? stat.AmountF : stat.Amount;
                    NewSum += amount;
                }
                else
                {
                    _toRemove.Add(stat);
                }
            }
            Sum = _lastSaveSum + NewSum;

            // Decay happens at most once per duration * 0.1 of world time, and only while some
            // carried-over sum remains; the value is clamped at zero and shows in Sum from the
            // next Update on.
            if (_lastSaveSum > 0 && _lastResetTime < world.Time.Time)
            {
                _lastResetTime = world.Time.Time + (_duration * _reduceFactor);
                _lastSaveSum -= _reduce;

                if (_lastSaveSum < 0)
                    _lastSaveSum = 0;
            }

            // Mean divides by the count taken before expired entries are pruned, so those entries
            // still count here; with no entries, Mean keeps its previous value.
            if (Data.Count > 0)
                Mean = Sum / Data.Count;
            
            foreach (AmountTimeStat stat in _toRemove)
            {
                Data.Remove(stat);
            }
            _toRemove.Clear();
        }
    }
    
    /// <summary>
    /// Fixed-size circular buffer of the most recent values with a running Sum and Mean, optionally
    /// clamping each added value to a range.
    /// </summary>
    public class RingBufferStat : StatList
    {
        /// <summary>
        /// Number of values behind Mean; Add keeps raising it past the buffer size, while Update
        /// resets it to the number of filled leading slots.
        /// </summary>
        public int Count;
        
        private AmountTimeStat[] Data;

        private int _nextIndex;
        /// <summary>
        /// Set once the write index wraps back to 0, meaning every slot has been written at least
        /// once.
        /// </summary>
        private bool _atLeastOneCycle;

        private bool _clamp;
        private float _min;
        private float _max;

        public RingBufferStat(int duration, float defaultMean)
            : this(duration, defaultMean, false, 0f, 0f)
        {
        }

        public RingBufferStat(int duration, float defaultMean, bool clamp, float min, float max)
        {
            Init(duration, defaultMean);
            _clamp = clamp;
            _min = min;
            _max = max;
        }

        public bool Use => _atLeastOneCycle;

        /// <summary>
        /// Returns the most recently written entry, or a zero entry when nothing has been added
        /// yet. After a wrap, with _nextIndex 0 and 50 slots, it reads Data[50 + 0 - 1] = Data[49].
        /// </summary>
        public AmountTimeStat Last()
        {
            if (!_atLeastOneCycle)
            {
                if (_nextIndex < 1)
                    return new AmountTimeStat(0,0d);
                return Data[_nextIndex - 1];    
            }
                
            
            if (_nextIndex >= 1)
                return Data[_nextIndex - 1];

            return Data[Data.Length + _nextIndex - 1];
        }
        
        /// <summary>
        /// Returns the entry written before the last one, or a zero entry when fewer than two
        /// exist. After a wrap, with _nextIndex 1 and 50 slots, it reads Data[50 + 1 - 2] =
        /// Data[49].
        /// </summary>
        public AmountTimeStat Previous()
        {
            if (!_atLeastOneCycle)
            {
                if (_nextIndex <= 1)
                    return new AmountTimeStat(0,0d);
                return Data[_nextIndex - 2];    
            }
            
            if (_nextIndex >= 2)
                return Data[_nextIndex - 2];

            return Data[Data.Length + _nextIndex - 2];
        }

        
        
        public void Write(BinaryWriter writer)
        {
            writer.Write(Count);
            writer.Write(Mean);
            writer.Write(Sum);
        }
        
        /// <summary>
        /// Reads the same int-float-float layout Write produces, taking the int as the buffer size,
        /// and starts an empty buffer holding the saved Mean and Sum.
        /// </summary>
        public void Read(BinaryReader reader, uint version)
        {
            int duration = reader.ReadInt32();
            _atLeastOneCycle = false;
            _nextIndex = 0;
            Data = new AmountTimeStat[duration];
            
            Mean = reader.ReadSingle();
            Sum = reader.ReadSingle();
            Count = 0;
        }

        /// <summary>
        /// Duration sets the slot count and must be positive, since GetNextID takes the index
        /// modulo the array length.
        /// </summary>
        private void Init(int duration, float defaultmean)
        {
            _atLeastOneCycle = false;
            Data = new AmountTimeStat[duration];
            Mean = defaultmean;
            Count = 0;
        }

        /// <summary>
        /// Returns the slot to write and advances the index with wraparound, so the oldest slot is
        /// overwritten once the buffer is full.
        /// </summary>
        private int GetNextID()
        {
            var retVal = _nextIndex;
            _nextIndex = (_nextIndex + 1) % Data.Length;
            if (!_atLeastOneCycle && _nextIndex == 0)
                _atLeastOneCycle = true;
            return retVal;
        }

        /// <summary>
        /// Mean here is the running mean of every value added since the last reset, including
        /// values already overwritten in the buffer.
        /// </summary>
        public void Add(float value, float time)
        {
            float clampValue = _clamp ? Mathf.Clamp(value, _min, _max) : value;
            Data[GetNextID()] = new AmountTimeStat(clampValue, time);
            Count++;
            Sum += clampValue;
            Mean = Sum / Count;
        }
        
        /// <summary>
        /// Restarts the index and totals, then records one value; array slots keep their old
        /// contents until they are overwritten.
        /// </summary>
        public void ResetToCurrent(float newval, float time)
        {
            _atLeastOneCycle = false;
            _nextIndex = 0;
            Count = 0;
            Mean = 0f;
            Sum = 0f;
            Add(newval, time);
        }

        /// <summary>
        /// Recomputes Sum and Mean from slot 0 up to the first slot whose time is 0 or less, which
        /// counts as unused, so a value added at time 0 ends the scan. With nothing counted, Sum
        /// and Mean become 0.
        /// </summary>
        public void Update()
        {
            float NewSum = 0;
            Count = Data.Length;
            for (int i = 0; i < Data.Length; i++)
            {
                AmountTimeStat store = Data[i];
                if (store.Time > 0)
                {
                    float val = store.UseFloat ? store.AmountF : store.Amount;
                    NewSum += val;
                        
                }
                else
                {
                    Count = i;
                    break;
                }
            }

            if (Count > 0)
            {
                Sum = NewSum;
                Mean = Sum / Count;
            }
            else
                Sum = Mean = 0;
        }
    }

    /// <summary>
    /// One timestamped amount stored as either an int or a float; UseFloat tells which field holds
    /// it, and the other field is 0.
    /// </summary>
    public struct AmountTimeStat
    {
        public readonly bool UseFloat;
        public readonly double Time;
        public readonly int Amount;
        public readonly float AmountF;

        public AmountTimeStat(int amount, double time)
        {
            Amount = amount;
            AmountF = 0;
            Time = time;
            UseFloat = false;
        }
        public AmountTimeStat(float amount, double time)
        {
            UseFloat = true;
            AmountF = amount;
            Amount = 0;
            Time = time;
        }
    }

    public TimedStatList FoodProductionStat;
    public TimedStatList FoodConsumtionStat;
    public TimedStatList HealthDamageStat;
    public TimedStatList EnergyDamageStat;
    public TimedStatList PoisonDamageStat;
    public TimedStatList HungerDamageStat;
    public Dictionary<string, int> TotalBuildingCountEver;
    public int NumberOfBerriesHarvested;
    public int NumberOfTimesTrebuchetUsed;
    public double LastFeedingTime;
    public double LastPettingTime;
    public double LastHealingTime;
    public double LastDetoxTime;
    /// <summary>
    /// Frame time accumulated since the last refresh of the stat lists.
    /// </summary>
    private float _lastTimeChecked;

    /// <summary>
    /// Times of -1 mean the event has not happened yet. All six lists use one in-game day as their
    /// window.
    /// </summary>
    public void Init(World world)
    {
        NumberOfTimesTrebuchetUsed = 0;
        NumberOfBerriesHarvested = 0;
        LastFeedingTime = -1;
        LastPettingTime = -1;
        LastHealingTime = -1;
        LastDetoxTime = -1;
        TotalBuildingCountEver = new Dictionary<string, int>();

        FoodProductionStat = new TimedStatList(Game.Settings.SecondsPerDay);
        FoodConsumtionStat = new TimedStatList(Game.Settings.SecondsPerDay);
        HealthDamageStat = new TimedStatList(Game.Settings.SecondsPerDay);
        EnergyDamageStat = new TimedStatList(Game.Settings.SecondsPerDay);
        PoisonDamageStat = new TimedStatList(Game.Settings.SecondsPerDay);
        HungerDamageStat = new TimedStatList(Game.Settings.SecondsPerDay);
    }

    /// <summary>
    /// Counts are keyed by the building settings' PersistentGUID, and the first call for a key
    /// stores 1. The world parameter is not read.
    /// </summary>
    public void IncreaseBuildingCountEver(World world, OccupantSettings building)
    {
        if (TotalBuildingCountEver.ContainsKey(building.PersistentGUID))
        {
            TotalBuildingCountEver[building.PersistentGUID]++;
            return;
        }
        
        TotalBuildingCountEver.Add(building.PersistentGUID, 1);
    }
    
    /// <summary>
    /// Returns 0 for a building that was never counted. The world parameter is not read.
    /// </summary>
    public int GetTotalBuildingCountEver(World world, OccupantSettings building)
    {
        if (TotalBuildingCountEver.ContainsKey(building.PersistentGUID))
        {
            return TotalBuildingCountEver[building.PersistentGUID];
        }

        return 0;
    }
    
    /// <summary>
    /// Refreshes the lists only after more than 0.5 of accumulated frame time has passed. Time is
    /// added after the check, so the first refresh comes on a later frame.
    /// </summary>
    public void Update(World world)
    {
        if (_lastTimeChecked > 0.5f)
        {
            _lastTimeChecked = 0;
            FoodProductionStat.Update(world);
            FoodConsumtionStat.Update(world);
            HealthDamageStat.Update(world);
            EnergyDamageStat.Update(world);
            PoisonDamageStat.Update(world);
            HungerDamageStat.Update(world);
        }
        _lastTimeChecked += Time.deltaTime;
    }

    /// <summary>
    /// Only the two food lists are written; the four damage lists are not saved and keep the state
    /// Init gave them.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        FoodProductionStat.Write(writer);
        FoodConsumtionStat.Write(writer);
        
        writer.Write(TotalBuildingCountEver.Count);
        
        foreach (var pair in TotalBuildingCountEver)
        {
            writer.Write(pair.Key);
            writer.Write(pair.Value);
        }
        writer.Write(NumberOfBerriesHarvested);
        writer.Write(NumberOfTimesTrebuchetUsed);
       
        writer.Write(LastFeedingTime);
        writer.Write(LastPettingTime);
        writer.Write(LastHealingTime);
        writer.Write(LastDetoxTime);
    }
    
    /// <summary>
    /// Reads fields in Save's order, skipping the parts a given save version lacks or leaving them
    /// at their Init values; Init must run first so the lists and the dictionary exist.
    /// </summary>
    public void Load(BinaryReader reader, uint version)
    {
        if (version < 7)
        {
            // Old saves hold a count of int-float pairs, which are read and discarded.
            var stickAmount2 = reader.ReadInt32();
            for (int i = 0; i < stickAmount2; i++)
            {
                reader.ReadInt32();
                reader.ReadSingle();
            }     
        }
        else
        {
            FoodProductionStat.Read(reader,  version);
            if(version>26)
                FoodConsumtionStat.Read(reader,  version);
            // Saves before version 98 hold four ring-buffer records; a throwaway RingBufferStat
            // reads each one to advance the stream.
            if (version < 98)
            {
                var dummyStat = new RingBufferStat(50, 0);
                dummyStat.Read(reader, version); //Oxygenprod
                dummyStat.Read(reader, version); //Oxygencons
                dummyStat.Read(reader, version); //Methaneprod
                dummyStat.Read(reader, version); //Methanecons
            }
        }

        if (version >= 117)
        {
            var valueAmount = reader.ReadInt32();
            for (int i = 0; i < valueAmount; i++)
            {
                var guid = reader.ReadString();
                var count = reader.ReadInt32();
                // TryAdd keeps the existing count when a key is already present.
                TotalBuildingCountEver.TryAdd(guid, count);
            }
        
            NumberOfBerriesHarvested = reader.ReadInt32();
            NumberOfTimesTrebuchetUsed = reader.ReadInt32();
            
        }

        if (version >= 121)
        {
            LastFeedingTime = reader.ReadDouble();
            LastPettingTime = reader.ReadDouble();
            LastHealingTime = reader.ReadDouble();
            LastDetoxTime = reader.ReadDouble();
        }
    }
}
