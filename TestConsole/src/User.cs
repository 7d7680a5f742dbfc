/*
 * Defines the User entity mapped to table TB_Profile through SilenceORM attributes. Id is marked
 * as an identity column and RecordId as the primary key, while the other properties carry no
 * Column attribute. Each property wraps a private backing field without extra logic.
 */
using SilenceORM.TableConfig;
using System;

namespace TestConsole
{
    [Table(TableName = "TB_Profile")]
    class User
    {
        private int id;

        private string recordId;

        private string userName;

        private int userStatus;

        private int userFrom;

        /// <summary>
        /// Nullable, so a User can have no creation time, and Program prints it through ?. so a
        /// missing value shows as empty.
        /// </summary>
        private DateTime? createTime;

        private bool isDel;

        [Column(IsIdentity = true)]
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        [Column(IsPrimaryKey = true)]
        public string RecordId
        {
            get { return recordId; }
            set { recordId = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public int UserStatus
        {
            get { return userStatus; }
            set { userStatus = value; }
        }

        public int UserFrom
        {
            get { return userFrom; }
            set { userFrom = value; }
        }

        public DateTime? CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }

        public bool IsDel
        {
            get { return isDel; }
            set { isDel = value; }
        }

        #region 构造方法

        public User()
        {
            
        }

        public User(int id, string name)
        {
            // Only Id and UserName are set, so the other fields stay 0, null or false.
            this.Id = id;
            this.UserName = name;
        }

        #endregion

        #region 方法
        public void ShowName(string name)
        {
            // Writes the argument it is given, not this user's UserName.
            Console.WriteLine(name);
        }

        /// <summary>
        /// 符合工厂模式的方法
        /// </summary>
        public User CreateUser(int id, string name)
        {
            // Builds a new User with the two-argument constructor and neither reads nor changes
            // the instance it is called on.
            return new User(id, name);
        }
        #endregion
    }
}
