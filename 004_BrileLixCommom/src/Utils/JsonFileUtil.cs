/*
 * Reads and writes JSON files with Newtonsoft.Json through one lazily created shared instance that
 * holds no other state. The read methods parse a file or stream into a JObject, a typed object or
 * a List<T>. The write methods serialize a value and replace the target file's contents.
 * ReadJsonStringToArrays is the only method that catches exceptions; the others let parse and I/O
 * errors reach the caller.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace BrileLix.Commom.Utils
{
    public class JsonFileUtil
    {
        private static volatile JsonFileUtil _instance;

        public static JsonFileUtil GetInstance()
        {
            // The instance is created on the first call and the same one is returned afterwards.
            if (_instance == null)
            {
                _instance = new JsonFileUtil();
            }
            return _instance;
        }

        /// <summary>
        /// 读取json文件，返回JObject对象
        /// </summary>
        /// <param name="filePath">文件的绝对路径</param>
        /// <returns></returns>
        public JObject ReadJson(string filePath)
        {
            using (StreamReader sr = File.OpenText(filePath))
            {
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    // The cast requires the file's root token to be a JSON object; an array or
                    // scalar root throws InvalidCastException here.
                    JObject jsonData = (JObject)JToken.ReadFrom(reader); //json数据存入JObject对象
                    return jsonData;
                }
            }
        }

        /// <summary>
        /// 读取json文件，返回相应的实体对象
        /// </summary>
        /// <typeparam name="T">实体对象类型</typeparam>
        /// <param name="filePath">文件的绝对路径</param>
        /// <returns></returns>
        public T ReadJson<T>(string filePath)
        {
            using (StreamReader sr = File.OpenText(filePath))
            {
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    JObject jsonData = (JObject)JToken.ReadFrom(reader); //json数据存入JObject对象
                    // The data goes from JObject to a string and then to T, so the root must still
                    // be an object because the cast on the previous line runs first.
                    var jsonString = JsonConvert.SerializeObject(jsonData); //将json数据序列化为字符数据
                    T data = JsonConvert.DeserializeObject<T>(jsonString); //将字符数据转换为相应的实体对象
                    return data;
                }
            }
        }

        /// <summary>
        /// 读取json文件，返回相应的实体对象数组 
        /// </summary>
        /// <typeparam name="T">实体对象类型</typeparam>
        /// <param name="filePath">文件的绝对路径</param>
        /// <returns></returns>
        public List<T> ReadJsonObjectToArrays<T>(string filePath)
        {
            using (StreamReader sr = File.OpenText(filePath))
            {
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    // This reads a JToken rather than a JObject, so a root array such as
                    // [{...},{...}] is accepted; a non-array root fails when deserialized as
                    // List<T>.
                    JToken jsonData = JToken.ReadFrom(reader); //json数据存入JToken对象
                    var jsonString = JsonConvert.SerializeObject(jsonData); //将json数据序列化为字符数据
                    List<T> data = JsonConvert.DeserializeObject<List<T>>(jsonString); //将字符数据转换为相应的实体对象集合
                    return data;
                }
            }
        }

        /// <summary>
        /// 将Json字符串读取为实体类
        /// 读取为List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public List<T> ReadJsonStringToArrays<T>(string filePath)
        {
            try
            {
                string data = File.ReadAllText(filePath);
                // An empty or whitespace-only file gives an empty list rather than the null that
                // deserializing blank text would return.
                if (string.IsNullOrWhiteSpace(data))
                {
                    return new List<T>();
                }
                // A file whose whole content is the literal null still deserializes to null, so
                // the result is not guaranteed to be non-null.
                return JsonConvert.DeserializeObject<List<T>>(data);
            }
            catch (Exception)
            {
                // A missing file, an access error or malformed JSON all end here, so callers
                // cannot tell a failure apart from an empty file.
                return new List<T>();
            }
        }

        /// <summary>
        /// 将Json流读取为实体类
        /// 读取为List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="stream"></param>
        /// <returns></returns>
        public List<T> ReadJsonStreamToArrays<T>(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));

            // Disposing the StreamReader also closes the caller's stream, so the stream cannot be
            // reused after this call.
            using (var sr = new StreamReader(stream))
            using (var reader = new JsonTextReader(sr))
            {
                var serializer = new JsonSerializer();
                return serializer.Deserialize<List<T>>(reader);
            }

        }

        /// <summary>
        /// 向json文件中写入数据，传入的参数为JObject对象
        /// </summary>
        /// <param name="filePath">文件的绝对路径</param>
        /// <param name="obj">json对象</param>
        public void WriteJson(string filePath, JObject obj)
        {

            // The StreamWriter creates the file or overwrites it completely, and the JSON is
            // written unindented because no Formatting is passed.
            using (var sw = new StreamWriter(filePath))
            {
                sw.Write(JsonConvert.SerializeObject(obj));
            }
        }

        /// <summary>
        /// 向json文件中写入数据，传入的参数为任意类型的对象,对象类型由T指定
        /// </summary>
        /// <typeparam name="T">对象模型类型</typeparam>
        /// <param name="filePath">文件的绝对路径</param>
        /// <param name="obj">任意类型的对象</param>
        public void WriteJson<T>(string filePath, T obj)
        {
            // When obj is null, the file receives the literal text null.
            using (var sw = new StreamWriter(filePath))
            {
                sw.Write(JsonConvert.SerializeObject(obj));
            }
        }

        /// <summary>
        /// 向json文件中写入数据，将实体对象集合序列化为字符数据写入文件
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="filePath">文件的绝对路径</param>
        /// <param name="objs">实体对象集合</param>
        public void WriteJsonArrays<T>(string filePath,List<T> objs)
        {
            using (var sw = new StreamWriter(filePath))
            {
                // The list is written as a JSON array, the shape that ReadJsonObjectToArrays and
                // ReadJsonStringToArrays expect when reading it back.
                sw.Write(JsonConvert.SerializeObject(objs));
            }
        }
    }
}
