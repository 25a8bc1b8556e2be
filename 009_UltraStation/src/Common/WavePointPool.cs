/*
 * Holds every wave page's points in memory under the page ID, plus the set of IDs marked as
 * edited. One process-wide instance from GetInstance keeps both collections, and each member that
 * touches them locks _lockObj. Points enter through InitWaveDataWithData, are handed out as the
 * stored list itself by GetCurrentWaveDatas, follow a new ID through ReplaceKey and leave with
 * RemoveWaveData.
 */
namespace UltraStation.Common
{
    /// <summary>
    /// 波形点数据池：每个波形页面的点按页面ID保存，并记录页面自上次保存后是否被编辑
    /// </summary>
    public class WavePointPool
    {
        /// <summary>
        /// 物理内存总量（MB），新建页面前与已占用的点数据量比较
        /// </summary>
        public static double _TotalPhysicalMemory = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1024.0 / 1024.0;

        /// <summary>
        /// volatile because GetInstance reads it outside the lock.
        /// </summary>
        private static volatile WavePointPool _instance = null;
        /// <summary>
        /// Guards the creation of the instance and also both collections below.
        /// </summary>
        private static readonly object _lockObj = new object();

        private readonly Dictionary<string, List<float>> _waveDatas = new Dictionary<string, List<float>>();
        /// <summary>
        /// An ID here need not have points in _waveDatas, because SetEditFlag accepts any ID.
        /// </summary>
        private readonly HashSet<string> _editedIds = new HashSet<string>();

        public static WavePointPool GetInstance()
        {
            if (_instance == null)
            {
                lock (_lockObj)
                {
                    // Checked again inside the lock: two threads can both pass the first check,
                    // and only the first to take the lock creates the pool.
                    if (_instance == null)
                    {
                        _instance = new WavePointPool();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// 页面的点（同一个列表，编辑直接作用于池中数据）；没有该页面时为null
        /// </summary>
        public List<float> GetCurrentWaveDatas(string id)
        {
            lock (_lockObj)
            {
                // A null id returns null before TryGetValue, which throws on a null key.
                return id != null && _waveDatas.TryGetValue(id, out var datas) ? datas : null;
            }
        }

        /// <summary>
        /// 用新数据替换页面的点，页面回到未编辑状态
        /// </summary>
        public void InitWaveDataWithData(string id, float[] datas)
        {
            lock (_lockObj)
            {
                // A new list is built from the array, so a list handed out earlier for this ID is
                // no longer the stored one.
                _waveDatas[id] = new List<float>(datas);
                _editedIds.Remove(id);
            }
        }

        public void SetEditFlag(string id, bool isEdited)
        {
            lock (_lockObj)
            {
                if (isEdited)
                {
                    // Adding an ID that is already marked does nothing.
                    _editedIds.Add(id);
                }
                else
                {
                    _editedIds.Remove(id);
                }
            }
        }

        public bool HasEditHistory(string id)
        {
            lock (_lockObj)
            {
                return _editedIds.Contains(id);
            }
        }

        /// <summary>
        /// 另存为后页面ID改为新路径，点和编辑标识随之移动
        /// </summary>
        public void ReplaceKey(string oldId, string newId)
        {
            lock (_lockObj)
            {
                // Same ID or unknown old ID: nothing moves and the edited mark stays as it is.
                if (oldId == newId || !_waveDatas.TryGetValue(oldId, out var datas))
                {
                    return;
                }
                _waveDatas.Remove(oldId);
                // Assignment through the indexer overwrites any page already stored under newId.
                _waveDatas[newId] = datas;
                // Remove returns true only when oldId was marked, so the mark moves only if it
                // existed.
                if (_editedIds.Remove(oldId))
                {
                    _editedIds.Add(newId);
                }
            }
        }

        /// <summary>
        /// 页面关闭时移除其点
        /// </summary>
        public void RemoveWaveData(string id)
        {
            lock (_lockObj)
            {
                _waveDatas.Remove(id);
                _editedIds.Remove(id);
            }
        }

        /// <summary>
        /// 所有页面的总点数
        /// </summary>
        public long TotalWaveLength
        {
            get
            {
                lock (_lockObj)
                {
                    // Summed as long so the total can pass the int range; three pages of
                    // 1,000,000,000 points give 3,000,000,000.
                    return _waveDatas.Values.Sum(s => (long)s.Count);
                }
            }
        }
    }
}
