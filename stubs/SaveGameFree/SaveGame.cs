// A stand-in for the SaveGame class of the Save Game Free asset (BayatGames.SaveGameFree), which no
// package registry serves, written for this project from its callers. Each value is kept as a JSON
// file named after its key under Application.persistentDataPath; the encoding is handed on to
// Newtonsoft.Json, which here also fills private setters and creates types without a
// parameterless constructor, as the scripts' saved profiles need.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace BayatGames.SaveGameFree
{
    public static class SaveGame
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new PrivateSetterResolver() };

        public static void Save<T>(string identifier, T obj) => File.WriteAllText(PathOf(identifier), JsonConvert.SerializeObject(obj, settings));

        public static T Load<T>(string identifier) => Load(identifier, default(T));

        public static T Load<T>(string identifier, T defaultValue)
        {
            string path = PathOf(identifier);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), settings) : defaultValue;
        }

        static string PathOf(string identifier)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            return Path.Combine(Application.persistentDataPath, identifier + ".json");
        }

        class PrivateSetterResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                if (member is PropertyInfo info && info.GetSetMethod(true) != null)
                    property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (contract.DefaultCreator == null)
                    contract.DefaultCreator = () => FormatterServices.GetUninitializedObject(objectType);
                return contract;
            }
        }
    }
}
