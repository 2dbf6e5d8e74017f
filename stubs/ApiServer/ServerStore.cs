// Stands in for the back-end server's database: users and issued tokens, in memory, seeded from seed.json.
namespace ApiServer
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;

    public class ServerUser
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class ServerStore
    {
        public List<ServerUser> Users { get; set; } = new List<ServerUser>();

        private readonly ConcurrentDictionary<string, ServerUser> tokens = new ConcurrentDictionary<string, ServerUser>();

        public static ServerStore Load(string seedPath) => JsonConvert.DeserializeObject<ServerStore>(File.ReadAllText(seedPath));

        public ServerUser FindUser(string userName, string password)
        {
            lock (Users)
                return Users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase) && u.Password == password);
        }

        public string IssueToken(ServerUser user)
        {
            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            tokens[token] = user;
            return token;
        }
    }
}
