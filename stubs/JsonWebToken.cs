// Stand-in for JWT's static JsonWebToken class, which JWT 3.0.1 no longer has: Encode and Decode
// hand on to JWT 3.0.1's JwtEncoder and JwtDecoder.
using JWT.Algorithms;
using JWT.Serializers;

namespace JWT
{
    public static class JsonWebToken
    {
        public static string Encode(object payload, string key, JwtHashAlgorithm algorithm)
        {
            var encoder = new JwtEncoder(new HMACSHAAlgorithmFactory().Create(algorithm), new JsonNetSerializer(), new JwtBase64UrlEncoder());
            return encoder.Encode(payload, key);
        }

        public static string Decode(string token, string key, bool verify)
        {
            var serializer = new JsonNetSerializer();
            var decoder = new JwtDecoder(serializer, new JwtValidator(serializer, new UtcDateTimeProvider()), new JwtBase64UrlEncoder());
            return decoder.Decode(token, key, verify);
        }
    }
}
