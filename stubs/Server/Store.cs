// Stand-in for the backend's database: companies and users in memory, loaded from seed.json;
// the SQLite side's users in a real SQLite file in the data folder; saved layouts and their
// pictures, and the quiz results in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace StandIn.Server
{
    public class Company
    {
        public string id { get; set; }
        public string name { get; set; }
        public string gptKey { get; set; }
        public string photonToken { get; set; }
        public string ip { get; set; }
        public string port { get; set; }
    }

    public class Account
    {
        public string userid { get; set; }
        public string username { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public string company { get; set; }
        public string avatar { get; set; } = "";
        public string[] roles { get; set; } = new string[0];
        public int numberOfPeople { get; set; }
        public bool isPaid { get; set; }
        public bool hasActivePackage { get; set; }
        public bool isClassModuleActive { get; set; }
        public bool isMrModuleActive { get; set; }
        public bool isQuizModuleActive { get; set; }
        public bool isMinigameModuleActive { get; set; }
        public bool isLogin { get; set; }
    }

    public class Lesson
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string status { get; set; }
        public string canvas_id { get; set; }
        public string company { get; set; }
        public string type { get; set; }
        public string roomStatus { get; set; } = "false";
        public string roomPassword { get; set; } = "";
        public string photon_id { get; set; } = "";
        public bool isClassModuleActive { get; set; }
        public bool isQuizModuleActive { get; set; }
        public bool isMinigameModuleActive { get; set; }
        public bool isMrModuleActive { get; set; }
        public List<string> users { get; set; } = new List<string>();
    }

    // A file the media hosts serve, made on request: a blank PNG of its size, or a small MP4.
    public class MediaFile
    {
        public string url { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    // A course's boards: poster and video links, slide decks (one page image link each page) and
    // the chalkboard recordings.
    public class CourseBoards
    {
        public string course { get; set; }
        public List<string> posters { get; set; } = new List<string>();
        public List<List<string>> slides { get; set; } = new List<List<string>>();
        public List<string> videos { get; set; } = new List<string>();
        public List<string> records { get; set; } = new List<string>();
    }

    // A catalogue product, an environment-kit object of the scene designer, or one of the demo
    // server's objects (company "demo"); its model and texture are files named after it.
    public class Product
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string category { get; set; }
        public string company { get; set; }
        public bool environment { get; set; }
        public string file { get; set; }
    }

    // A saved classroom layout: its objects as the designer sent them, its pictures, and the id of
    // the teacher's reference that lists it.
    public class Layout
    {
        public string _id { get; set; }
        public string referenceId { get; set; }
        public string teacherId { get; set; }
        public string name { get; set; }
        public JsonElement data { get; set; }
        public string createdAt { get; set; }
        public string updatedAt { get; set; }
        public List<string> newPics { get; set; } = new List<string>();
        public List<string> oldPics { get; set; } = new List<string>();
    }

    // A student's quiz result as the quiz posts it, after an answer or, final, at the end.
    public class QuizResult
    {
        public string studentName { get; set; }
        public int points { get; set; }
        public int trueCount { get; set; }
        public int falseCount { get; set; }
        public string quizId { get; set; }
        public string courseId { get; set; }
        public bool final { get; set; }
    }

    public class Store
    {
        class Seed
        {
            public List<Company> companies { get; set; }
            public List<Account> users { get; set; }
            public List<Account> sqliteUsers { get; set; }
            public List<Lesson> lessons { get; set; }
            public List<MediaFile> files { get; set; }
            public List<CourseBoards> boards { get; set; }
            public List<string> avatarModels { get; set; }
            public List<Product> products { get; set; }
            public Dictionary<string, JsonElement> quizzes { get; set; }
        }

        public readonly List<Company> Companies;
        public readonly List<Account> Users;
        public readonly List<Lesson> Lessons;
        public readonly List<MediaFile> Files;
        public readonly List<CourseBoards> Boards;
        public readonly List<string> AvatarModels;
        public readonly List<Product> Products;
        public readonly Dictionary<string, JsonElement> Quizzes;
        public readonly List<QuizResult> QuizResults = new List<QuizResult>();
        public readonly List<Layout> Layouts = new List<Layout>();
        public readonly Dictionary<string, byte[]> Pictures = new Dictionary<string, byte[]>();
        public readonly Dictionary<string, byte[]> Imaging = new Dictionary<string, byte[]>();
        public readonly string SqlitePath;
        readonly object gate = new object();

        public Store(string dataFolder)
        {
            using (Stream s = typeof(Store).Assembly.GetManifestResourceStream("StandIn.Server.seed.json"))
            {
                Seed seed = JsonSerializer.Deserialize<Seed>(s);
                Companies = seed.companies;
                Users = seed.users;
                Lessons = seed.lessons;
                Files = seed.files;
                Boards = seed.boards;
                AvatarModels = seed.avatarModels;
                Products = seed.products;
                Quizzes = seed.quizzes;
                Directory.CreateDirectory(dataFolder);
                SqlitePath = Path.Combine(dataFolder, "SelbenixDB.db");
                using (SqliteConnection db = Open())
                {
                    Run(db, "CREATE TABLE IF NOT EXISTS users (id INTEGER PRIMARY KEY AUTOINCREMENT, username TEXT UNIQUE NOT NULL, password TEXT NOT NULL)");
                    foreach (Account a in seed.sqliteUsers)
                        Run(db, "INSERT OR IGNORE INTO users (username, password) VALUES ($u, $p)", ("$u", a.username), ("$p", a.password));
                }
            }
        }

        public T Locked<T>(Func<T> action)
        {
            lock (gate)
                return action();
        }

        public Account FindUser(string nameOrEmail)
        {
            return Users.FirstOrDefault(u => string.Equals(u.email, nameOrEmail, StringComparison.OrdinalIgnoreCase) || u.username == nameOrEmail);
        }

        public Lesson FindLesson(string canvasId)
        {
            return Lessons.FirstOrDefault(l => l.canvas_id == canvasId);
        }

        public Company FindCompany(string id)
        {
            return Companies.FirstOrDefault(c => c.id == id);
        }

        public SqliteConnection Open()
        {
            var db = new SqliteConnection("Data Source=" + SqlitePath);
            db.Open();
            return db;
        }

        public static int Run(SqliteConnection db, string sql, params (string name, object value)[] args)
        {
            using (SqliteCommand command = db.CreateCommand())
            {
                command.CommandText = sql;
                foreach (var a in args)
                    command.Parameters.AddWithValue(a.name, a.value);
                return command.ExecuteNonQuery();
            }
        }

        public static object Scalar(SqliteConnection db, string sql, params (string name, object value)[] args)
        {
            using (SqliteCommand command = db.CreateCommand())
            {
                command.CommandText = sql;
                foreach (var a in args)
                    command.Parameters.AddWithValue(a.name, a.value);
                return command.ExecuteScalar();
            }
        }
    }
}
