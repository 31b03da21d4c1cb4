/*
 * Builds a grid of UI elements from a TableContent: a header of localized column titles and one
 * clickable row per entry. Each cell's width is a fraction of the table width, and thin bars
 * separate the cells. When the content raises OnContentUpdated, everything is destroyed and
 * rebuilt. When it raises OnContentSoftUpdated, cell texts are rewritten in place if the row count
 * is unchanged. Clicking a row reports its zero-based index through OnRowSelected, and
 * OnTableUpdated fires after every build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
	public class Table : MonoBehaviour
	{
		public delegate void RowSelected(int i);

		public delegate void TableUpdatedEvent();
		
		/// <summary>
		/// Receives the zero-based row index, which matches the position in the content lists.
		/// </summary>
		public RowSelected OnRowSelected;
		public TableUpdatedEvent OnTableUpdated;

		[Header("Colors")]
		[SerializeField] private Color _headerColor = Color.white;
		[SerializeField] private Color _rowOddColor = Color.white;
		[SerializeField] private Color _rowEvenColor = Color.white;

		[SerializeField] private RectTransform _headerSpawnPoint;
		[SerializeField] private RectTransform _rowsLayoutGroup;

		[Header("Prefabs")]
		[SerializeField] private RectTransform _headerContainer;
		[SerializeField] private Button _rowContainer;
		[SerializeField] private RectTransform _bar;
		[SerializeField] private TextMeshProUGUI _text;
		[SerializeField] private TranslationTextElementScript _emptyTableText;

		[Header("Content")]
		[SerializeField] private List<Column> _columns;
		[SerializeField] private TableContent _content;

		private RectTransform _rt;
		private int _length;
		/// <summary>
		/// Cell texts indexed as [row][column], kept so UpdateContent can change them without
		/// rebuilding the rows.
		/// </summary>
		private List<List<TextMeshProUGUI>> _rows;
		private const float ROW_HEIGHT = 55f;
		private const float BAR_WIDTH = 2f;
		private const string COLUMN_TRANSLATION_PREFIX = "UI.mainMenu.tableColumns.";
		public int Length => _length;

		private void Start()
		{
			_content.OnContentUpdated += ForceReset;
			_content.OnContentSoftUpdated += UpdateContent;
			// The empty-table message shows whenever a build produced no rows.
			OnTableUpdated += () =>
			{
				_emptyTableText.gameObject.SetActive(_length == 0);
			};
			// The width of this RectTransform sets the size of the header, the rows and the cells.
			_rt = transform as RectTransform;
			ResetTable();
			SetupTable();
		}

		private void ForceReset()
		{
			ResetTable();
			SetupTable();
		}

		private void SetupTable()
		{
			AddHeader();
			AddRows();
			OnTableUpdated?.Invoke();
		}

		private void AddHeader()
		{
			RectTransform headerContainer = Instantiate(_headerContainer, _headerSpawnPoint);
			headerContainer.GetComponent<Image>().color = _headerColor;
			// The header spans the full table width at ROW_HEIGHT, and a zero anchoredPosition
			// places it at the spawn point.
			headerContainer.sizeDelta = new Vector2(_rt.sizeDelta.x, ROW_HEIGHT);
			headerContainer.anchoredPosition = Vector2.zero;
			
			
			for (int i = 0; i < _columns.Count; i++)
			{
				string localizationKey = COLUMN_TRANSLATION_PREFIX + _columns[i].TranslationKey;
				// Every column gets a separator bar after it except the last.
				AddTranslatedValueToContainer(headerContainer, i, localizationKey,
					i != _columns.Count - 1);
			}
		}

		private void AddRows()
		{
			// The content is column-major, with each column name mapped to a list of cell values,
			// so the row count is the length of the first list.
			var rows = _content.GetContentAsRows();
			_length = rows.ElementAt(0).Value.Count;
			_rows = new List<List<TextMeshProUGUI>>();

			for (int i = 0; i < _length; i++)
			{
				var rowButton = Instantiate(_rowContainer, _rowsLayoutGroup);
				rowButton.image.color = i % 2 == 0 ? _rowEvenColor : _rowOddColor;
				// A copy of i, so each click listener captures its own row index.
				int j = i;
				
				rowButton.onClick.AddListener(delegate { OnRowSelected?.Invoke(j); });
				
				RectTransform rowContainer = rowButton.transform as RectTransform;
				rowContainer.sizeDelta = new Vector2(_rt.sizeDelta.x, ROW_HEIGHT);

				var row = new List<TextMeshProUGUI>();
				for (int k = 0; k < _columns.Count; k++)
				{
					if (_columns[k].Localization)
					{
						// Column.TranslationKey selects the content list; a localized column
						// treats the value as a translation key, and any other column shows it as
						// text.
						row.Add(AddTranslatedValueToContainer(rowContainer, k, rows[_columns[k].TranslationKey][i],
							k != _columns.Count - 1));
					}
					else
					{
						row.Add(AddValueToContainer(rowContainer, k, rows[_columns[k].TranslationKey][i],
							k != _columns.Count - 1));
					}
				}
				
				_rows.Add(row);
			}
		}

		private void ResetTable()
		{
			foreach (Transform element in _headerSpawnPoint.transform)
			{
				Destroy(element.gameObject);
			}
			foreach (Transform element in _rowsLayoutGroup.transform)
			{
				Destroy(element.gameObject);
			}
		}

		private void UpdateContent()
		{
			var rows = _content.GetContentAsRows();
			// A new row count needs new row objects, which this method doesn't create, so it
			// returns and leaves the rebuild to OnContentUpdated.
			if (_length != rows.ElementAt(0).Value.Count)
			{
				return;
			}

			for (int i = 0; i < _length; i++)
			{
				for (int j = 0; j < _columns.Count; j++)
				{
					if (_columns[j].Localization)
					{
						// A localized cell is changed through the translation component on the
						// same object, not through its text.
						_rows[i][j].GetComponent<TranslationTextElementScript>().ConfigElementKey = rows[_columns[j].TranslationKey][i];
					}
					else
					{
						_rows[i][j].text = rows[_columns[j].TranslationKey][i];
					}
				}
			}
		}

		private TextMeshProUGUI AddValueToContainer(RectTransform container, int i, string value, bool addBarAfter)
		{
			TextMeshProUGUI text = Instantiate(_text, container);
			// The cell width is the column's Width fraction of the table width; for example, 0.25
			// on an 800-unit table gives 200.
			text.rectTransform.sizeDelta = new Vector2(_rt.sizeDelta.x * _columns[i].Width, ROW_HEIGHT);
			text.text = value;

			if (addBarAfter)
			{
				RectTransform bar = Instantiate(_bar, container);
				bar.sizeDelta = new Vector2(BAR_WIDTH, ROW_HEIGHT);
			}

			return text;
		}
		
		private TextMeshProUGUI AddTranslatedValueToContainer(RectTransform container, int i, string key, bool addBarAfter)
		{
			TextMeshProUGUI text = Instantiate(_text, container);
			text.rectTransform.sizeDelta = new Vector2(_rt.sizeDelta.x * _columns[i].Width, ROW_HEIGHT);
			
			var localizationScript = text.GetComponent<TranslationTextElementScript>();
			localizationScript.ConfigElementKey = key;

			if (addBarAfter)
			{
				RectTransform bar = Instantiate(_bar, container);
				bar.sizeDelta = new Vector2(BAR_WIDTH, ROW_HEIGHT);
			}

			return text;
		}
		
		[Serializable]
		public class Column
		{
			/// <summary>
			/// Serves as the key into the content dictionary and, together with
			/// COLUMN_TRANSLATION_PREFIX, as the header's localization key.
			/// </summary>
			public string TranslationKey;
			public float Width;
			public bool Localization;
		}
	}
}
