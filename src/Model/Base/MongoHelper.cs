/*
 * Converts objects to and from JSON with the MongoDB BSON serializer. The static constructor runs
 * before first use: it registers an ObjectSerializer that accepts every type and a convention that
 * ignores unknown elements for all classes, so extra JSON fields do not fail loading.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Bson.Serialization.Serializers;

namespace ETModel
{
    public static class MongoHelper
    {
        static MongoHelper()
        {
            BsonSerializer.RegisterSerializer(new ObjectSerializer(type => true));
            ConventionRegistry.Register("IgnoreExtraElements", new ConventionPack { new IgnoreExtraElementsConvention(true) }, type => true);
        }

        public static string ToJson(object obj) => obj.ToJson(obj.GetType());

        public static T FromJson<T>(string json) => BsonSerializer.Deserialize<T>(json);

        public static object FromJson(System.Type type, string json) => BsonSerializer.Deserialize(json, type);
    }
}
