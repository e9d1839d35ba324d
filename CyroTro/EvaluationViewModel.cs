/*
 * Holds the state of an artwork valuation form as a view model whose change events keep bound
 * controls up to date. EvaluationHelper pairs a data key with a display label and a selected flag
 * that raises its own change event. The view model keeps fixed lists of these helpers for
 * technique, condition, type, edition and catalogue status, and stores each choice as an int index
 * into its list. Provenance and certificate choices are held as separate helper instances whose
 * selected flags are toggled. The setters of the form properties raise PropertyChanged only when
 * the new value differs. Dimensioni, Artist, IsScultura and HasTiratura are computed from the
 * stored fields on each read and raise no event of their own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
namespace CyroTro
{
    /// <summary>
    /// One selectable option, pairing the key sent as data with the Italian label shown to the
    /// user.
    /// </summary>
    public class EvaluationHelper : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only by the selected setter; assigning key or text raises no event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public string key { get; set; }
        public string text { get; set; }
        /// <summary>
        /// Private backing store for selected; it starts as false, so every option begins
        /// unselected.
        /// </summary>
        bool _selected { get; set; }
        public bool selected { get{ return _selected; } 
            set
            {
                // Notifies only on a real change, so setting the same value again does not fire
                // bound handlers.
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged("selected");
                }
            }
        }
        /// <summary>
        /// k is stored as the key sent as data and t as the label, and no change event is raised
        /// here.
        /// </summary>
        public EvaluationHelper(string k, string t)
        {
            key = k;
            text = t;
        }
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Checks for subscribers first, because invoking a null delegate would throw a
			// NullReferenceException.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
    }
    /// <summary>
    /// Form state for a valuation request; every index field starts at -1, meaning nothing is
    /// chosen yet.
    /// </summary>
    public class EvaluationViewModel:INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by every form property setter with the public property's own name, such as
        /// "Technique".
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stored as object, so the photo value is kept and returned exactly as it was given.
        /// </summary>
        object photo_front { get; set; }
        object photo_back { get; set; }
        object photo_signature { get; set; }
        /// <summary>
        /// Stay null until set; the public getters substitute fixed default file names in their
        /// place.
        /// </summary>
        string photo_front_name { get; set; }
        string photo_back_name { get; set; }
        string photo_signature_name { get; set; }
        /// <summary>
        /// -1 means no technique chosen; the converters show "-" for it.
        /// </summary>
        int technique_index { get; set; } = -1;
        /// <summary>
        /// Each provenance and certificate option is a separate instance, so its selected flag is
        /// tracked on its own.
        /// </summary>
        EvaluationHelper source_collezioni { get; set; } = new EvaluationHelper("collezioni_famose", "collezione famosa");
        EvaluationHelper source_gallerie { get; set; } = new EvaluationHelper("gallerie", "galleria");
        EvaluationHelper source_artisti { get; set; } = new EvaluationHelper("artisti", "artista");
        EvaluationHelper source_privati { get; set; } = new EvaluationHelper("privati", "privato");
        EvaluationHelper certification_fondazione { get; set; } = new EvaluationHelper("fondazione", "fondazione");
        EvaluationHelper certification_galleria { get; set; } = new EvaluationHelper("galleria", "galleria");
        EvaluationHelper certification_autentica { get; set; } = new EvaluationHelper("autentica_artista", "autentica dell'artista");
        EvaluationHelper certification_nessuna { get; set; } = new EvaluationHelper("none", "nessuna");
        /// <summary>
        /// Index into condition_options; -1 means no condition is chosen.
        /// </summary>
        int condition_index { get; set; } = -1;
        /// <summary>
        /// Index into tipo_options; HasTiratura reads it.
        /// </summary>
        int type_artwork_index { get; set; } = -1;
        /// <summary>
        /// Index into tiratura_options; -1 means no edition range is chosen.
        /// </summary>
        int edition_index { get; set; } = -1;
        /// <summary>
        /// Dimensions are kept as the raw text entered and are parsed only when Dimensioni is read.
        /// </summary>
        string base_artwork { get; set; }
        string height_artwork { get; set; }
        string depth_artwork { get; set; }
        string year_artwork { get; set; }
        /// <summary>
        /// Index into catalogato_options; -1 means neither answer is chosen.
        /// </summary>
        int cataloged_index { get; set; } = -1;
        string artist_name { get; set; }
		string artist_pk { get; set; }
        /// <summary>
        /// List order matters: the indexes used elsewhere point into these lists, and IsScultura
        /// relies on the sculpture entry being at index 4.
        /// </summary>
        public List<EvaluationHelper> technique_options { get; set; } = new List<EvaluationHelper>()
        {
            new EvaluationHelper("olio","tecnica ad olio"),
            new EvaluationHelper("mista_acrilico","misto acrilico"),
            new EvaluationHelper("acquerello","fatto ad acquerello"),
            new EvaluationHelper("disegno_tempera_altro","è un disegno o una tempera o altro"),
            new EvaluationHelper("scultura","opera è una scultura"),
            new EvaluationHelper("stampa_fotografica","stampa fotografica"),
        };
        /// <summary>
        /// Condition reads and writes an index into this list.
        /// </summary>
        public List<EvaluationHelper> condition_options { get; set; } = new List<EvaluationHelper>()
        {
            new EvaluationHelper("ottimo_buono","ottimo/buono"),
            new EvaluationHelper("daritoccare","da ritoccare"),
        };
        /// <summary>
        /// Index 1 is the edition choice that HasTiratura checks.
        /// </summary>
        public List<EvaluationHelper> tipo_options { get; set; } = new List<EvaluationHelper>()
        {
            new EvaluationHelper("unico","l’opera è unica"),
            new EvaluationHelper("atiratura","l’opera ha una tiratura"),
        };
        /// <summary>
        /// Tiratura reads and writes an index into this list, which is only meaningful when
        /// HasTiratura is true.
        /// </summary>
        public List<EvaluationHelper> tiratura_options { get; set; } = new List<EvaluationHelper>()
        {
			new EvaluationHelper("0_9","0-9"),
			new EvaluationHelper("10_50","10-50"),
            new EvaluationHelper("51_100","51-100"),
            new EvaluationHelper("GT_100","più di 100"),
		};
        /// <summary>
        /// The keys are the strings "true" and "false", not bool values.
        /// </summary>
        public List<EvaluationHelper> catalogato_options { get; set; } = new List<EvaluationHelper>()
        {
            new EvaluationHelper("true","catalogata"),
            new EvaluationHelper("false","non catalogata"),
        };
		/// <summary>
		/// True only when the chosen technique is at index 4 of technique_options, the sculpture
		/// entry.
		/// </summary>
		public bool IsScultura()
		{
			if (technique_index == 4)
				return true;
			return false;
		}
        /// <summary>
        /// True only when Tipo is 1, the edition entry; -1 and 0 both give false.
        /// </summary>
        public bool HasTiratura()
        {
            if (type_artwork_index == 1)
                return true;
            return false;
        }
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Checks for subscribers first, because invoking a null delegate would throw.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		/// <summary>
		/// The setter compares against the raw field, not the fallback, so assigning
		/// "photo_front.jpg" while the field is null still stores it and notifies.
		/// </summary>
		public string Photo_Front_Name
        {
			// Falls back to a fixed file name when none was set, so the getter never returns null
			// or empty.
			get { return (String.IsNullOrEmpty(photo_front_name))?"photo_front.jpg":photo_front_name; }
            set
            {
                if (photo_front_name != value)
                {
                    photo_front_name = value;
                    OnPropertyChanged("Photo_Front_Name");
                }
            }
        }
		public object Photo_Front
		{
			get { return photo_front; }
			set
			{
				// Both sides are typed as object, so this compares references: a different object
				// with the same content still counts as a change.
				if (photo_front != value)
				{
					photo_front = value;
					OnPropertyChanged("Photo_Front");
				}
			}
		}
		public string Photo_Back_Name
		{
            // Same fallback as Photo_Front_Name, with its own default file name.
            get { return (String.IsNullOrEmpty(photo_back_name)) ? "photo_back.jpg" : photo_back_name; }
			set
			{
				if (photo_back_name != value)
				{
					photo_back_name = value;
					OnPropertyChanged("Photo_Back_Name");
				}
			}
		}
		public object Photo_Back
		{
			get { return photo_back; }
			set
			{
				if (photo_back != value)
				{
					photo_back = value;
					OnPropertyChanged("Photo_Back");
				}
			}
		}
		public string Photo_Signature_Name
		{
            // Same fallback pattern, with the signature photo's default file name.
            get { return (String.IsNullOrEmpty(photo_signature_name)) ? "photo_signature.jpg" : photo_signature_name; }
			set
			{
				if (photo_signature_name != value)
				{
					photo_signature_name = value;
					OnPropertyChanged("Photo_Signature_Name");
				}
			}
		}
		public object Photo_Signature
		{
			get { return photo_signature; }
			set
			{
				if (photo_signature != value)
				{
					photo_signature = value;
					OnPropertyChanged("Photo_Signature");
				}
			}
		}
        /// <summary>
        /// No range check is made, so any int is stored, including values past the end of
        /// technique_options.
        /// </summary>
        public int Technique
        {
			get { return technique_index; }
            set
            {
                if (technique_index != value)
                {
                    technique_index = value;
                    OnPropertyChanged("Technique");
                }
            }
        }
        /// <summary>
        /// Notifies only when a different helper instance is assigned; toggling selected on the
        /// current instance raises only that helper's own event.
        /// </summary>
        public EvaluationHelper SourceCollezioni
		{
			get { return this.source_collezioni; }

			set {
                if (source_collezioni != value)
                {
                    source_collezioni = value;
                    OnPropertyChanged("SourceCollezioni");
                }
			}
		}
		public EvaluationHelper SourceGallerie
		{
			get { return this.source_gallerie; }

			set
			{
				if (source_gallerie != value)
				{
					source_gallerie = value;
					OnPropertyChanged("SourceGallerie");
				}
			}
		}
		public EvaluationHelper SourceArtisti
		{
			get { return this.source_artisti; }

			set
			{
				if (source_artisti != value)
				{
					source_artisti = value;
					OnPropertyChanged("SourceArtisti");
				}
			}
		}
		public EvaluationHelper SourcePrivati
		{
			get { return this.source_privati; }

			set
			{
				if (source_privati != value)
				{
					source_privati = value;
					OnPropertyChanged("SourcePrivati");
				}
			}
		}

		/// <summary>
		/// The certificate flags are independent in this class, so selecting one does not clear the
		/// others.
		/// </summary>
		public EvaluationHelper CertificationFondazione
		{
			get { return this.certification_fondazione; }

			set
			{
				if (certification_fondazione != value)
				{
					certification_fondazione = value;
					OnPropertyChanged("CertificationFondazione");
				}
			}
		}
		public EvaluationHelper CertificationGalleria
		{
			get { return this.certification_galleria; }

			set
			{
				if (certification_galleria != value)
				{
					certification_galleria = value;
					OnPropertyChanged("CertificationGalleria");
				}
			}
		}
		public EvaluationHelper CertificationAutentica
		{
			get { return this.certification_autentica; }

			set
			{
				if (certification_autentica != value)
				{
					certification_autentica = value;
					OnPropertyChanged("CertificationAutentica");
				}
			}
		}
		public EvaluationHelper CertificationNessuna
		{
			get { return this.certification_nessuna; }

			set
			{
				if (certification_nessuna != value)
				{
					certification_nessuna = value;
					OnPropertyChanged("CertificationNessuna");
				}
			}
		}
		public int Condition
        {
            get { return condition_index; }
            set
            {
                if (condition_index != value)
                {
                    condition_index = value;
                    OnPropertyChanged("Condition");
                }
            }
        }
		/// <summary>
		/// Raises only "Tipo"; HasTiratura raises no event of its own, so it has to be read again
		/// after a change.
		/// </summary>
		public int Tipo
		{
			get { return type_artwork_index; }
			set
			{
				if (type_artwork_index != value)
				{
					type_artwork_index = value;
					OnPropertyChanged("Tipo");
				}
			}
		}
		/// <summary>
		/// Is kept as it is when Tipo changes, so an earlier edition choice survives a switch back
		/// to the unique entry.
		/// </summary>
		public int Tiratura
		{
			get { return edition_index; }
			set
			{
				if (edition_index != value)
				{
					edition_index = value;
					OnPropertyChanged("Tiratura");
				}
			}
		}
		/// <summary>
		/// Raises only "Base_Artwork"; Dimensioni raises no event of its own, so it has to be read
		/// again after a change.
		/// </summary>
		public string Base_Artwork
		{
			get { return base_artwork; }
			set
			{
				if (base_artwork != value)
				{
					base_artwork = value;
					OnPropertyChanged("Base_Artwork");
				}
			}
		}
		public string Height_Artwork
		{
			get { return height_artwork; }
			set
			{
				if (height_artwork != value)
				{
					height_artwork = value;
					OnPropertyChanged("Height_Artwork");
				}
			}
		}
		public string Depth_Artwork
		{
			get { return depth_artwork; }
			set
			{
				if (depth_artwork != value)
				{
					depth_artwork = value;
					OnPropertyChanged("Depth_Artwork");
				}
			}
		}
        /// <summary>
        /// Builds a label such as "120x80x5cm" from base "120.7", height "80" and depth "5"; each
        /// part is cut down to a whole number.
        /// </summary>
        public String Dimensioni
        {
            get {

                // One variable receives all three parse results in turn; each int is taken right
                // after its own parse.
                double basex;
                int b = 0;
                // Text that does not parse as a number counts as 0 rather than throwing.
                if (Double.TryParse(base_artwork, NumberStyles.Float, CultureInfo.InvariantCulture, out basex))
                {
                    // The cast truncates toward zero, so "120.7" becomes 120 and "-3.9" becomes
                    // -3.
                    b = (int)basex;
                }
				int h = 0;
				if (Double.TryParse(height_artwork, NumberStyles.Float, CultureInfo.InvariantCulture, out basex))
				{
					h = (int)basex;
				}
				int d = 0;
				if (Double.TryParse(depth_artwork, NumberStyles.Float, CultureInfo.InvariantCulture, out basex))
				{
					d = (int)basex;
				}
                // With base "abc", height null and depth null, this gives "0x0", and the final
                // result is "0x0cm".
                String result = b.ToString()+"x"+h.ToString();
                // Depth is added only when its text is not null, so an empty string still adds
                // "x0".
                if (depth_artwork != null)
                    result += "x"+d.ToString();
                result += "cm";
                return result;
            }
        }
		/// <summary>
		/// Kept as free text with no check that it is a valid year.
		/// </summary>
		public string Year_Artwork
		{
			get { return year_artwork; }
			set
			{
				if (year_artwork != value)
				{
					year_artwork = value;
					OnPropertyChanged("Year_Artwork");
				}
			}
		}
		/// <summary>
		/// Index into catalogato_options, whose keys are text rather than bool values.
		/// </summary>
		public int Catalogato
		{
			get { return cataloged_index; }
			set
			{
				if (cataloged_index != value)
				{
					cataloged_index = value;
					OnPropertyChanged("Catalogato");
				}
			}
		}
		public string Artist_Name
		{
			get { return artist_name; }
			set
			{
				if (artist_name != value)
				{
					artist_name = value;
					OnPropertyChanged("Artist_Name");
				}
			}
		}
		/// <summary>
		/// Stored and compared as plain text, separately from Artist_Name.
		/// </summary>
		public string Artist_Pk
		{
			get { return artist_pk; }
			set
			{
				if (artist_pk != value)
				{
					artist_pk = value;
					OnPropertyChanged("Artist_Pk");
				}
			}
		}
        /// <summary>
        /// Falls back to the unknown-artist label only when the name is null; an empty name is
        /// returned as is.
        /// </summary>
        public string Artist {
            get {
                if (artist_name != null)
                    return artist_name;
                return "artista sconosciuto";
            }
        }
    }
}
