/*
 * Exercises the SilenceORM EF context's generic select, insert, update and delete calls against
 * the User entity. Each operation has its own static method that builds a User, fills only the
 * properties that operation needs and passes it to EFContext. Main runs only SelectAll.
 */
using SilenceORM.EF;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TestConsole
{
    class Program
    {
        static void Main(string[] args)
        {
          

            SelectAll();
        }

        static void SelectAll()
        {
            // Passes null instead of a User instance, and checks the result for null before
            // looping over it.
            IList<User> users = EFContext.Select<User>(null);

            if (users != null)
            {
                foreach (User user in users)
                {
                    Console.WriteLine("用户名：{0}，GUID：{1}", user.UserName, user.RecordId);
                }
            }           
        }

        static void Select()
        {
            User user = new User();
            user.Id = 7;
            user.UserStatus = 1;

            // The User passed here has only Id 7 and UserStatus 1 assigned, and every other
            // property keeps its default value.
            IList<User> users = EFContext.Select<User>(user);

            // A null result and an empty list both skip the loop.
            if (users != null && users.Count > 0)
            {
                foreach (User u in users)
                {
                    // CreateTime is nullable; a row with no creation time prints an empty one.
                    Console.WriteLine("用户名：{0}，主键：{1}，创建时间：{2}", u.UserName, u.RecordId, u.CreateTime?.ToShortDateString());
                }
            }
        }

        static void Insert()
        {
            User user = new User();
            // The "B" format wraps the GUID in braces, giving the same braced 38-character shape
            // as the literal RecordId values in Update and Delete.
            user.RecordId = Guid.NewGuid().ToString("B");
            user.UserStatus = 1;
            user.UserName = "testuser";
            user.CreateTime = DateTime.Now;

            EFContext.Insert<User>(user);
        }

        static void Update()
        {
            User user = new User();
            // Only RecordId, UserName and UserStatus are assigned, so UserFrom, CreateTime and
            // IsDel keep their defaults.
            user.RecordId = "{7e922480-71e9-458b-9df3-4d8a3e9860e1}";
            user.UserName = "testuser123456";
            user.UserStatus = 1;

            EFContext.Update<User>(user);
        }

        static void Delete()
        {
            User user = new User();
            // RecordId is the only property assigned, and it is the one User marks with
            // IsPrimaryKey.
            user.RecordId = "{bc8407f5-c93c-41af-b50f-a22b8d9e1dde}";
     
            EFContext.Delete<User>(user);
        }
    }
}
