using System;

namespace CADImport
{
	/// <summary>
	/// Отображаемый объект: слой, видимость, пространство (модель/лист), масштаб типа линии
	/// </summary>
	public class CADPlotEntity : CADObjectEntity
	{
		internal CADLayer layer;
		internal bool visibility = true;
		internal int paperSpace;
		internal float lineTypeScale = 1;

		public override CADLayer Layer
		{
			get { return layer; }
			set { layer = value; }
		}

		public override bool Visibility
		{
			get { return visibility; }
			set { visibility = value; }
		}

		internal override int PaperSpace
		{
			get { return paperSpace; }
			set { paperSpace = value; }
		}

		public virtual bool Visible
		{
			get { return visibility; }
			set { visibility = value; }
		}

		public float LineTypeScale
		{
			get { return lineTypeScale; }
			set { lineTypeScale = value; }
		}

		internal override void AssignEntity(CADEntity Source)
		{
			base.AssignEntity(Source);
			if (Source is CADObjectEntity)
				converter = ((CADObjectEntity)Source).Converter;
			layer = Source.Layer;
			visibility = Source.Visibility;
			paperSpace = Source.PaperSpace;
			if (Source is CADPlotEntity)
				lineTypeScale = ((CADPlotEntity)Source).lineTypeScale;
		}

		internal virtual void AssignEntity(CADPlotEntity Source)
		{
			AssignEntity((CADEntity)Source);
		}
	}

	/// <summary>
	/// Группа объектов (блок, полилиния, таблица, раздел): список подчиненных объектов и их рамка
	/// </summary>
	public class CADGroup : CADPlotEntity
	{
		internal CADEntityCollection entities = new CADEntityCollection();
		internal DRect box = CADConst.BadRect();
		// порядок видовых экранов листа: первый (с наименьшим Handle) - сам лист
		internal int viewPortOrdIndex = -1;
		internal CADViewPort viewPortWithMinIndex;

		public override DRect Box
		{
			get { return box; }
		}

		public override int Count
		{
			get { return entities.Count; }
		}

		public override CADEntityCollection Entities
		{
			get { return entities; }
		}

		public override bool AddEntity(CADEntity E)
		{
			entities.Add(E);
			return true;
		}

		/// <summary>
		/// Передает подчиненные объекты в процедуру Proc
		/// </summary>
		public virtual void Iterate(CADConverter AConverter, CADEntityProc Proc)
		{
			for (int i = 0; i < entities.Count; i++)
				entities[i].Invoke(AConverter, Proc);
		}

		/// <summary>
		/// Рамка группы - объединение рамок видимых подчиненных объектов
		/// </summary>
		public override void Loaded(CADConverter AConverter)
		{
			converter = AConverter;
			box = CADConst.BadRect();
			for (int i = 0; i < entities.Count; i++)
				if (entities[i].Visibility)
					CADConst.UnionDRect(ref box, entities[i].Box);
		}
	}

	/// <summary>
	/// Раздел файла (TABLES, BLOCKS, ENTITIES): объекты текущего пространства
	/// </summary>
	public class CADSection : CADTable
	{
		public override void Iterate(CADConverter AConverter, CADEntityProc Proc)
		{
			for (int i = 0; i < entities.Count; i++)
				if (entities[i].PaperSpace == AConverter.PaperSpace)
					entities[i].Invoke(AConverter, Proc);
		}
	}
}
