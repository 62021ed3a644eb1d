using CADImport;


namespace ObjectsSelection
{
    /// <summary>
    /// Этот класс нам нужен лишь для того, чтобы оперировать данными, которые будут хаотично меняться во время рисования
    /// </summary>
    public class CurrentSelection
    {
        /// <summary>
        /// Static, so every caller and every CurrentSelection instance share this one matrix.
        /// </summary>
        public static SelectionMatrix selectionMatrix = new SelectionMatrix(); //Матрица, описывающая все возможные выделения

        public CurrentSelection() { }
    }
}
