using System;
using System.Collections;
using System.IO;

namespace CADImport
    {
	/// <summary>
	/// Список шрифтов SHX
	/// </summary>
	public class SHXFontList
		{
		/// <summary>
		/// Шрифт по умолчанию
		/// </summary>
		private string defaultFont;				// имя

		/// <summary>
		/// Путь к шрифту по умолчанию
		/// </summary>
		private string defaultFontPath;			// full path

		/// <summary>
		/// Список шрифтов
		/// </summary>
		private ArrayList fonts;				// данные шрифтов

		/// <summary>
		/// Список стилей
		/// </summary>
		private ArrayList styles;				// list of TextStyle

		/// <summary>
		/// Список имен шрифтов
		/// </summary>
		private ArrayList fontNames;			// список имен шрифтов

		/// <summary>
		/// Список путей поиска шрифтов
		/// </summary>
		private ArrayList searchPath;			// пути поиска шрифтов

		// шрифт по умолчанию
        public string DefaultFont
			{
			get { return defaultFont; }
			}

		// файл шрифта по умолчанию
        public string DefaultFontPath
			{
			get { return defaultFontPath; }
            set { defaultFontPath = value; }
			}

		// список шрифтов
        public ArrayList Fonts
			{
			get { return fonts; }
			}

		// список имен шрифтов
        public ArrayList FontNames
			{
			get { return fontNames; }
			}

		// список стилей
        public ArrayList Styles
			{
			get { return styles; }
			}

		// пути для поиска
        public ArrayList SearchPath
			{
			get { return searchPath; }
			}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="aSearchPath">Пути поиска</param>
		/// <param name="aDefault">Файл шрифта</param>
        public SHXFontList(string aSearchPath, string aDefault)
            {
            fonts       = new ArrayList();// fonts list
            styles      = new ArrayList();// loaded fonts list
            fontNames   = new ArrayList();// font names list
            searchPath  = new ArrayList();// дерево поиска

            // цикл первоначального обхода путей поиска
            string str = aSearchPath;// строка путей поиска
    		string dir = "";

            // Entries are separated by ';'. Only entries naming an existing folder are kept, in
            // the given order, and that order decides which folder wins when a font file exists in
            // several. Empty entries fail Directory.Exists and are dropped.
            int c = str.IndexOf(";");

            while (c != -1)
                {
                dir = str.Substring(0,c).Trim();
                if( Directory.Exists(dir) )
                    {
                    int index = dir.Length-1;
                    // A trailing separator is needed because FontFile joins folder and file name
                    // by plain concatenation. Without it, "fonts" + "txt.shx" would give
                    // "fontstxt.shx".
                    if (dir[index] != Path.DirectorySeparatorChar)
                        dir = dir + Path.DirectorySeparatorChar;
                    
                    searchPath.Add(dir);
                    }

                str = str.Remove(0,c+1);
                c = str.IndexOf(";");
                }

            // добавляем последний элемент
            dir = str.Trim();
            // The text after the last ';', or the whole string when there is no ';', is handled
            // here. An empty tail, as after a trailing ';', adds no folder.
            int i;

            // если строка пуста, путь не добавляем, но шрифт по умолчанию все равно ищем
            if (dir != "")
                {
                // если поиск не нашел папки - выходим
                if (!Directory.Exists(dir)) return;

                // если все в норме, то добавляем в список поиска
                i = dir.Length-1;
                if (dir[i] != Path.DirectorySeparatorChar)
                    dir = dir + Path.DirectorySeparatorChar;

                searchPath.Add(dir);
                }



            // далее ищем шрифт по умолчанию в заданных каталогах и запоминаем его путь
            defaultFont = aDefault.ToUpper();
            
            // цикл поиска к файлу *.shx по умолчанию в указанных путях поиска
            i = 0;
            // The first folder that holds the default font wins. If none does, defaultFontPath
            // keeps its value, which is null unless set through DefaultFontPath. AddStyle falls
            // back to that value for any font it cannot find.
            while( i < searchPath.Count)
                {
                string path = FontFile((string)searchPath[i], defaultFont);
                if( path != "" )
                    {
                    defaultFontPath = path;
                    break;
                    }

                i++;
                }
            }

		/// <summary>
		/// Путь к файлу шрифта в папке при любом регистре букв имени или "", если файла нет
		/// </summary>
		internal static string FontFile(string aDir, string aName)
			{
			// The exact-case name is tried first. Otherwise the folder listing is compared
			// case-insensitively, so "TXT.SHX" also finds "txt.shx". Directory.GetFiles throws if
			// aDir no longer exists. A miss returns "" rather than null, and callers test for "".
			if (File.Exists(aDir + aName))
				return aDir + aName;
			foreach (string file in Directory.GetFiles(aDir))
				if (string.Compare(Path.GetFileName(file), aName, true) == 0)
					return file;
			return "";
			}

		/// <summary>
		/// Добавить стиль
		/// </summary>
		/// <param name="aName"></param>
		/// <param name="aFontName"></param>
		/// <param name="aBigFontName"></param>
		/// <param name="aVertical"></param>
		/// <param name="aUpSideDown"></param>
		/// <param name="aBackwards"></param>
		/// <param name="aObliqueAngle"></param>
		/// <param name="aWidth"></param>
        public void AddStyle( string aName, string aFontName, string aBigFontName, bool aVertical, bool aUpSideDown, bool aBackwards, double aObliqueAngle, double aWidth)
            {
            string str;
            TextStyle st;
            int Ind, i;
            SHXFont Font;

            // имя файла простого шрифта
            str = aFontName;
            // The extension test ignores case, so "txt" becomes "txt.SHX" while "txt.shx" stays as
            // it is.
            if( str.ToUpper().IndexOf(".SHX") == -1 )
                str = str + ".SHX";

            // параметры текста
            st = new TextStyle();

            // Style names are stored upper-case, with ".SHX" appended the same way, e.g.
            // "Standard" becomes "STANDARD.SHX".
            st.name = aName.ToUpper();  // копируем запрошенное имя стиля в стиль
            if( st.name.ToUpper().IndexOf(".SHX") == -1 )
                st.name = st.name + ".SHX";

            st.vertical = aVertical;
            st.upSideDown = aUpSideDown;
            st.backwards = aBackwards;
            st.obliqueAngle = aObliqueAngle;
            st.width = aWidth;

            // цикл поиска файла простого шрифта по путям поиска
            i = 0;
            // Folders are tried in search order and the first match is used.
            while( i < searchPath.Count)
                {
                // путь к шрифту
                string path = FontFile((string)searchPath[i], str);

                // проверяем наличие файла по указанному пути
                st.fontExists = path != "";
                if( st.fontExists )
                    {
                    // если файл найден, сохраняем его путь для шрифта
                    st.fontPath = path;
                    break;// terminate the loop
                    }

                // если файл по искомому имени не найден, переходим к следующему пути поиска
                i = i + 1;
                }

            // если файл для активного стиля не найден
            // все равно привязываем стиль к нему. он будет найден позже,
            // после того, как будут считаны пути поиска
            if (!st.fontExists)
                st.fontPath = defaultFontPath;

            // если такой шрифт уже есть в списке, то мы добавляем указатель на него в структуру стиля
            Ind = fonts.IndexOf(aName);
            if( Ind != -1 )
                {
                // если такой шрифт в списке уже есть
                st.fontIndex = Ind;
                }
                else
                {
                // создаем полноценный SHX шрифт
                Font = new SHXFont(st.fontPath);
                // Load runs before the font is added. If it throws, neither fonts nor fontNames
                // gains an entry for this font, and the style is never stored.
                Font.Load();

                        // добавляем SHX шрифт в список загруженных шрифтов
                        st.fontIndex = fonts.Add(Font);// добавить полноценный шрифт в список стилей
                                                       // возвращаем индекс добавленного в конец списка элемента - индекс шрифта в списке (состоянии)

                        // добавляем в список имен шрифтов имя этого шрифта
                        // имя этого шрифта - запись в названии стиля
                        fontNames.Add(aFontName);
                }

            // обработка пути широкого шрифта
            str = aBigFontName;
            // An empty big font name means no big font. bigFontIndex -1 marks this, and no search
            // or load takes place.
            if( str == "" )
                {
                st.bigFontIndex = -1;
                st.bigFontPath = "";
                }
                else
                {
                // обработка пути широкого шрифта
                str = aBigFontName;
                if( str.ToUpper().IndexOf(".SHX") == -1 )
                    str = str + ".SHX";

                // цикл поиска файла широкого шрифта по путям поиска
                i = 0;
                while( i < searchPath.Count)
                    {
                    // путь к шрифту
                    string path = FontFile((string)searchPath[i], str);

                    // проверяем наличие файла по указанному пути
                    st.fontExists = path != "";
                    if (st.fontExists)
                        {
                        // если файл найден, сохраняем его путь для шрифта
                        st.bigFontPath = path;
                        break;// terminate the loop
                        }

                    // если файл по искомому имени не найден, переходим к следующему пути поиска
                    i = i + 1;
                    }

                // если файл для активного стиля не найден
                // все равно привязываем стиль к нему. он будет найден позже,
                // после того, как будут считаны пути поиска
                if (!st.fontExists)
                    st.bigFontPath = defaultFontPath;

                // если шрифт не загружен - загружаем его:
                Ind = fonts.IndexOf(aBigFontName);
                if( Ind != -1 )
                    {
                    // если такой шрифт в списке уже есть
                    st.bigFontIndex = Ind;
                    }
                    else
                    {
                    // создаем полноценный SHX шрифт
                    Font = new SHXFont(st.bigFontPath);
                    Font.Load();

                        // добавляем SHX шрифт в список загруженных шрифтов
                        st.bigFontIndex = fonts.Add(Font);// добавить полноценный шрифт в список стилей
                                                          // возвращаем индекс добавленного в конец списка элемента - индекс шрифта в списке (состоянии)

                        // добавляем в список имен шрифтов имя этого шрифта
                        // имя этого шрифта - запись в названии стиля
                        fontNames.Add(aBigFontName);
                    }
                }

            // The style is stored only after its fonts have been resolved and loaded.
            styles.Add(st);// добавляем новый стиль в список стилей
            }
        }
    }
