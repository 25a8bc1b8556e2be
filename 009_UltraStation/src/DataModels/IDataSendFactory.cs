using MiveVik.Communication;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace UltraStation.DataModels
{
    public class IDataSendFactory
    {
        /// <summary>
        /// 发生器注册信息类
        /// </summary>
        public class SenderRegistInfo
        {
            public Type SenderType { get; set; }  //发生器类型
            public List<string> SenderIns { get; set; }  //发生器支持机型
        }
        /// <summary>
        /// 缓存的程序集反射信息
        /// </summary>
        private static ConcurrentDictionary<string, Type> mReflectorCaches = new ConcurrentDictionary<string, Type>();

        public static List<SenderRegistInfo> senders = new List<SenderRegistInfo>();

        /// <summary>
        /// 发生器注册
        /// </summary>
        public static void IRegist()
        {
            // Registration runs once. Later calls keep the first list, so types loaded afterwards
            // are never registered.
            if (senders != null && senders.Count > 0)
                return;

           // 遍历获取所有继承 IDataSendService 的对应发生器对象
            var senderList = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a=>LoadableTypes(a).Where(t=>t.GetInterfaces().Contains(typeof(IDataSendService)))).ToList();
            if(senderList != null)
            {  
                foreach (var item in senderList)
                {
                    if (!item.IsAbstract  && !item.IsGenericTypeDefinition)
                    {
                        // Each concrete implementer needs a public parameterless constructor. This
                        // instance only supplies the model list from GetInsType.
                        IDataSendService sender = (IDataSendService)Activator.CreateInstance(item);
                        senders.Add(new SenderRegistInfo() { SenderType = item, SenderIns = sender.GetInsType() });
                    }
                }
            }
        }

        /// <summary>
        /// The types of an assembly that load. A type whose base cannot be loaded (a WPF type
        /// where WPF is absent) is left out instead of hiding every sender.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// 依据机型获取发生器
        /// </summary>
        public static IDataSendService GetTypeIns(string Intype)
        {
            // If a model appears in two senders, the first registered wins. This returns null for
            // unknown models or before IRegist has run.
            var senderInfo =  senders.FirstOrDefault(s => s.SenderIns.Contains(Intype));
            if (senderInfo == null) return null;
            // A new sender instance is created on every call.
            return Activator.CreateInstance(senderInfo.SenderType) as IDataSendService;
        }
    }
}
