/*
 * File-backed persistence: each entity type is kept as a JSON array file under App_Data, beside a
 * store for binary files there. ServiceLocator hands out one repository factory per HTTP request.
 * Each table is read once when first requested, handlers query and change its in-memory rows, and
 * Commit merges the changes back. Every read and write goes through Locked, which serialises
 * threads with a monitor and processes with a byte lock on a shared file. Save merges by Id, so
 * rows that others changed concurrently survive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Raldatro.GpsModel;
using Raldatro.GpsModel.Advertisings;
using Raldatro.GpsModel.Payments;

namespace Raldatro.LocationService.Infrastructure
{
    public interface IRepository<T> where T : class
    {
        /// <summary>
        /// 按属性 Id 取，没有时为 null
        /// </summary>
        T Load(object id);
        IQueryable<T> Query();
        void Insert(T entity);
        /// <summary>
        /// 替换 Id 相同的行
        /// </summary>
        void Update(T entity);
        void Delete(T entity);
    }

    public interface IUnitOfWork
    {
        void Commit();
    }

    public interface IRepositoryFactory
    {
        IRepository<GpsUser> CreateGpsUser();
        IRepository<GpsUserSort> CreateGpsUserSort();
        IRepository<EquipmentCmd> CreateEquipmentCmd();
        IRepository<DelayPlaceOrder> CreateDelayPlaceOrder();
        IRepository<PaymentManage> CreatePaymentManage();
        IRepository<PaymentsInfo> CreatePaymentsInfo();
        IRepository<PaymentsBill> CreatePaymentsBill();
        IRepository<PictureAdvertisement> CreatePictureAdvertisement();
        IRepository<T> Create<T>() where T : class;
        IUnitOfWork GetUnitOfWork();
    }

    public interface IFileStoreFactory
    {
        IFileStore CreateFileStore<T>();
    }

    public interface IFileStore
    {
        byte[] Get(string name);
    }

    /// <summary>
    /// 服务定位：仓储工厂每个请求一个（存于 HttpContext.Items）
    /// </summary>
    public class ServiceLocator
    {
        public static readonly ServiceLocator Instance = new ServiceLocator();

        public T GetService<T>() where T : class
        {
            // File store factories hold no state and are created fresh on each call, outside the
            // per-request cache.
            if (typeof(T) == typeof(IFileStoreFactory)) return new FileStoreFactory() as T;
            var context = HttpContext.Current;
            // Cached by the requested interface type, so IRepositoryFactory and IUnitOfWork
            // requests get separate instances. Handlers therefore take the unit of work from
            // factory.GetUnitOfWork(). Without an HttpContext, every call creates a new factory.
            var factory = context == null ? null : context.Items[typeof(T)] as T;
            if (factory == null)
            {
                // A T that the JSON factory does not implement becomes null here and is returned
                // as null.
                factory = new JsonRepositoryFactory() as T;
                if (context != null) context.Items[typeof(T)] = factory;
            }
            return factory;
        }
    }

    /// <summary>
    /// 每种实体一个 JSON 数组文件 App_Data/&lt;类型名&gt;.json，代替平台的 SQL 数据库
    /// </summary>
    public class JsonRepositoryFactory : IRepositoryFactory, IUnitOfWork
    {
        internal static readonly object FileLock = new object();

        /// <summary>
        /// All data paths resolve inside the App_Data folder of the application base directory.
        /// </summary>
        internal static string DataPath(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", name);
        }

        /// <summary>
        /// 读写数据文件：进程内用 FileLock，与别的进程（设备网关）用 App_Data/.lock 的文件锁
        /// </summary>
        internal static void Locked(Action work)
        {
            // The monitor stops threads of this process from contending for the byte lock, which
            // then excludes other processes locking the same first byte.
            lock (FileLock)
            using (var file = new FileStream(DataPath(".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                // Lock throws IOException while another handle holds the byte, so this retries
                // every 5 ms with no timeout.
                while (true)
                {
                    try { file.Lock(0, 1); break; }
                    catch (IOException) { Thread.Sleep(5); }
                }
                // work runs while both locks are held. Disposing the stream closes the handle,
                // which releases the byte lock, and the monitor is released after that.
                work();
            }
        }

        /// <summary>
        /// One table per entity type for this factory's lifetime, so repeated Create calls share
        /// rows and uncommitted changes.
        /// </summary>
        private readonly Dictionary<Type, IJsonTable> tables = new Dictionary<Type, IJsonTable>();

        public IRepository<GpsUser> CreateGpsUser() { return Create<GpsUser>(); }

        public IRepository<GpsUserSort> CreateGpsUserSort() { return Create<GpsUserSort>(); }

        public IRepository<EquipmentCmd> CreateEquipmentCmd() { return Create<EquipmentCmd>(); }

        public IRepository<DelayPlaceOrder> CreateDelayPlaceOrder() { return Create<DelayPlaceOrder>(); }

        public IRepository<PaymentManage> CreatePaymentManage() { return Create<PaymentManage>(); }

        public IRepository<PaymentsInfo> CreatePaymentsInfo() { return Create<PaymentsInfo>(); }

        public IRepository<PaymentsBill> CreatePaymentsBill() { return Create<PaymentsBill>(); }

        public IRepository<PictureAdvertisement> CreatePictureAdvertisement() { return Create<PictureAdvertisement>(); }

        public IRepository<T> Create<T>() where T : class
        {
            IJsonTable table;
            // The first request for a type reads its file; later calls return the same instance.
            if (!tables.TryGetValue(typeof(T), out table)) tables[typeof(T)] = table = new JsonRepository<T>();
            return (IRepository<T>)table;
        }

        public IUnitOfWork GetUnitOfWork() { return this; }

        /// <summary>
        /// 把本工厂读过的每张表里改过、加上与删掉的行并回文件
        /// </summary>
        public void Commit()
        {
            // Each table saves in its own locked step, so a failure partway leaves earlier tables
            // written and later ones not.
            foreach (var table in tables.Values) table.Save();
        }
    }

    internal interface IJsonTable
    {
        void Save();
    }

    public class JsonRepository<T> : IRepository<T>, IJsonTable where T : class
    {
        /// <summary>
        /// Rows are keyed by the public property named Id, read by reflection.
        /// </summary>
        private static readonly PropertyInfo IdProperty = typeof(T).GetProperty("Id");

        /// <summary>
        /// The file name is the entity type's short name, such as GpsUser.json.
        /// </summary>
        private readonly string path = JsonRepositoryFactory.DataPath(typeof(T).Name + ".json");

        private readonly List<T> rows;

        /// <summary>
        /// 每行读入（或上次写回）时的 JSON，按 Id；提交时只并回与它不同的行，别的请求同时写的行不被盖掉
        /// </summary>
        private readonly Dictionary<object, string> saved = new Dictionary<object, string>();

        public JsonRepository()
        {
            List<T> read = null;
            JsonRepositoryFactory.Locked(() => read = Read());
            rows = read ?? new List<T>();
            // The snapshot uses the same serializer settings as Save, so an unchanged row produces
            // identical text and is skipped.
            foreach (var row in rows) saved[IdProperty.GetValue(row, null)] = JsonConvert.SerializeObject(row, Extend.JsonSettings);
        }

        private List<T> Read()
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path), Extend.JsonSettings) : null;
        }

        public T Load(object id)
        {
            // Matches with object.Equals on the boxed value, so id must have the property's own
            // type: a Guid row never matches its string form.
            return rows.FirstOrDefault(row => Equals(IdProperty.GetValue(row, null), id));
        }

        public IQueryable<T> Query()
        {
            // LINQ runs over the in-memory list and yields the live row objects; edits to them are
            // what Save later detects.
            return rows.AsQueryable();
        }

        public void Insert(T entity)
        {
            // Only an Id still at Guid.Empty gets a new Guid; a preset Id is kept, and duplicates
            // are not checked.
            if (Equals(IdProperty.GetValue(entity, null), Guid.Empty)) IdProperty.SetValue(entity, Guid.NewGuid(), null);
            rows.Add(entity);
        }

        public void Update(T entity)
        {
            var index = rows.FindIndex(row => Equals(IdProperty.GetValue(row, null), IdProperty.GetValue(entity, null)));
            // An entity whose Id is not among the loaded rows is ignored, not added.
            if (index >= 0) rows[index] = entity;
        }

        public void Delete(T entity)
        {
            rows.RemoveAll(row => Equals(IdProperty.GetValue(row, null), IdProperty.GetValue(entity, null)));
        }

        public void Save()
        {
            JsonRepositoryFactory.Locked(() =>
            {
                // Re-reads the file inside the lock, so the merge starts from whatever other
                // requests or processes wrote since this table was loaded.
                var current = Read() ?? new List<T>();
                var ids = new HashSet<object>(rows.Select(row => IdProperty.GetValue(row, null)));
                // Ids present in the snapshot but gone from rows were deleted by this request, and
                // only those are removed from the file.
                foreach (var deleted in saved.Keys.Where(id => !ids.Contains(id)).ToList())
                {
                    current.RemoveAll(row => Equals(IdProperty.GetValue(row, null), deleted));
                    saved.Remove(deleted);
                }
                foreach (var row in rows)
                {
                    var id = IdProperty.GetValue(row, null);
                    var json = JsonConvert.SerializeObject(row, Extend.JsonSettings);
                    string before;
                    // Unchanged rows keep the file's version. Example: this request loaded rows 1
                    // and 2, another request changed row 2 and committed, and this one changed row
                    // 1. The file ends with this request's row 1 and the other's row 2.
                    if (saved.TryGetValue(id, out before) && before == json) continue;
                    var index = current.FindIndex(other => Equals(IdProperty.GetValue(other, null), id));
                    // A changed row replaces the file's row with the same Id; otherwise it is
                    // appended as new.
                    if (index >= 0) current[index] = row; else current.Add(row);
                    // Refreshing the snapshot makes a later Commit write only what changed after
                    // this one.
                    saved[id] = json;
                }
                // The whole merged list is rewritten, even when no row changed.
                File.WriteAllText(path, JsonConvert.SerializeObject(current, Formatting.Indented, Extend.JsonSettings));
            });
        }
    }

    /// <summary>
    /// 文件存储 App_Data/Files/&lt;类型名&gt;/&lt;文件名&gt;
    /// </summary>
    public class FileStoreFactory : IFileStoreFactory
    {
        public IFileStore CreateFileStore<T>()
        {
            return new FileStore(typeof(T).Name);
        }
    }

    public class FileStore : IFileStore
    {
        private readonly string folder;

        public FileStore(string folder)
        {
            this.folder = folder;
        }

        public byte[] Get(string name)
        {
            lock (JsonRepositoryFactory.FileLock)
            {
                // Path.GetFileName keeps only the last segment of name, so x/y.amr reads y.amr
                // from the folder. A missing file throws from ReadAllBytes.
                return File.ReadAllBytes(Path.Combine(JsonRepositoryFactory.DataPath("Files"), folder, Path.GetFileName(name)));
            }
        }
    }
}
