using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PostHelper.Services;
using System;

namespace PostHelper
{          /// <summary>
           /// Класс загрузчика. Реализация наботается по наследственному принципу
           /// </summary>
    [Serializable()]
    public abstract class AUploadService
    {
        #region Propertyes
        readonly Guid _id;

        string _name;


        string _user;
        string _pass;
        string _remotepath;
        string _startpath;
        #endregion

        UploadServiceEnum.Type _type = UploadServiceEnum.Type.Nothing;
        #region Common

        public string Response { get; set; }

        // Remote path for upload
        public string RemotePath
        {
            get { return _remotepath; }
            // Splits on both slash kinds and drops empty parts, so "/a//b\\c/" becomes "a\b\c" on
            // Windows; a null value leaves the old path as it was.
            set
            {
                string _dir = System.IO.Path.DirectorySeparatorChar.ToString();
                var regex = new Regex(@"[/\\]", RegexOptions.IgnoreCase);
                if (value != null)
                {
                    var _mas = regex.Split(value).Where(s => s != string.Empty).ToList();
                    _remotepath = string.Join(_dir, _mas);
                }
            }
        }
        public string StartPath
        {
            get { return _startpath; }
            set { _startpath = value; }
        }


        /// <summary>
        /// The separator from RemotePath is kept, so the result may mix "/" and "\"; only a double
        /// forward slash is collapsed.
        /// </summary>
        public string FullRemotePath
        {
            get { return (StartPath + "/" + RemotePath).Replace("//","/"); }
        }

      
        public UploadServiceEnum.Type Type
        {
            get { return _type; }
            set { _type = value; }
        }

     
        public string User
        {
            get { return _user; }
            set { _user = value; }
        }

        public string Pass
        {
            get { return _pass; }
            set { _pass = value; }
        }

        #endregion  


        #region MyRegion
        public AUploadService()
        {
            // A fresh ID is made on construction only; a deserialized object keeps the ID it was
            // saved with.
            _id = Guid.NewGuid();
        }

        public Guid ID { get { return _id; } }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        #endregion

        #region CommonActions
        /// <summary>
        /// Список папок на сервере
        /// </summary>
        /// <returns>Список папок</returns>
        public abstract List<string> getFolders(string path, WriteLog wl=null);
        /// <summary>
        /// Проверка существования папки на сервере
        /// </summary>
        /// <param name="path">Путь к папке по которому проверяем сущкствует ли эта дирректория или нет</param>
        public abstract Boolean isFolderExist(string path);
        /// <summary>
        /// Создание папки на сервере
        /// </summary>
        public abstract Boolean CreateFolder(string path);

        /// <summary>
        /// Метод прерывания загрузки. В настоящий момент не используется
        /// </summary>
        public abstract void CancelOperation();

        #region UploadProgressDialog

        /// <summary>
        /// Процесс загрузки файлов списком. У разных сервисов имеет разные реализации
        /// </summary>
        /// <param name="pic_list">Список картинок</param>
        /// <param name="pe">Метод обратного вызова (Индикатор загрузки)</param>
        /// <param name="wl">Метод обратного вызова (Записи в лог-файл)</param>
        /// <returns>Возращает истину при успешном завершении</returns>
        public abstract Boolean uploadPictureList(List<PictureFile> pic_list, ProgressEvent pe, WriteLog wl);
        
        #endregion       
        #endregion       


    }
}
