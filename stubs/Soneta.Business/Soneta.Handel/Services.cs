// Stand-in for the host ERP's API (Soneta.Handel and Soneta.Handel.RelacjeDokumentow.Api): the
// relations service (corrections, child documents), the turnover worker and print parameters.
// Written from the add-on's callers; not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Magazyny;
using Soneta.Types;

namespace Soneta.Handel
{
    /// <summary>Marks a line of the target document's candidates for copying.</summary>
    public class RelacjaPozycjiWorker
    {
        public DokumentDocelowy Docelowy { get; set; }
        public PozycjaDokHandlowego Pozycja { get; set; }
        public bool Kopiuj
        {
            get => Docelowy.Wybrane.Contains(Pozycja);
            set { if (value) Docelowy.Wybrane.Add(Pozycja); else Docelowy.Wybrane.Remove(Pozycja); }
        }
    }

    /// <summary>The margin of the document's lines against the goods' last purchase price.</summary>
    public class ObrotyDokumentuWorker
    {
        private readonly DokumentHandlowy _dokument;

        public ObrotyDokumentuWorker(Context context) { _dokument = context.Get<DokumentHandlowy>(); }

        private decimal Koszt => _dokument.Pozycje.Sum(p => (decimal)p.Ilosc.Value * (decimal)(p.Towar?.OstatniaCenaZakupu.Netto.Value ?? 0));

        /// <summary>The lines' value after discounts less their cost.</summary>
        public decimal Marża => _dokument.Pozycje.Sum(p => p.WartoscCy) - Koszt;

        /// <summary>The lines' value before discounts less their cost.</summary>
        public decimal MarżaMagazynu => _dokument.Pozycje.Sum(p => (decimal)p.Cena.Value * (decimal)p.Ilosc.Value) - Koszt;
    }

    public class ParametryWydrukuDokumentu : ContextBase
    {
        public ParametryWydrukuDokumentu(Context context) : base(context) { }
        public bool Duplikat { get; set; }
        public int IloscKopii { get; set; }
        public bool Oryginał { get; set; }
        public bool Rabat { get; set; }
    }
}

namespace Soneta.Handel.Reports
{
    public class SprzedazSnippet
    {
        public class MyParametryWydruku : ContextBase
        {
            public MyParametryWydruku(Context context) : base(context) { }
            public bool Duplikat { get; set; }
            public bool Rabat { get; set; }
            public bool WgCen { get; set; }
        }
    }
}

namespace Soneta.Handel.RelacjeDokumentow.Api
{
    /// <summary>The document being made and the candidate lines it may copy.</summary>
    public class DokumentDocelowy
    {
        internal DokumentDocelowy(IEnumerable<PozycjaDokHandlowego> pozycje, Magazyn magazyn)
        {
            Pozycje = pozycje.ToArray();
            Magazyn = magazyn;
        }

        public IEnumerable<PozycjaDokHandlowego> Pozycje { get; }
        public Magazyn Magazyn { get; }
        internal HashSet<PozycjaDokHandlowego> Wybrane { get; } = new HashSet<PozycjaDokHandlowego>();
    }

    public class HandlerSet
    {
        public Action<DokumentDocelowy> WybierzPozycjeCallback { get; set; }
        public Func<Context, Magazyn> WybierzMagazynCallback { get; set; }
    }

    public interface IRelacjeService
    {
        IEnumerable<DokumentHandlowy> NowaKorekta(DokumentHandlowy[] dokumenty);
        IEnumerable<DokumentHandlowy> NowyPodrzednyIndywidualny(DokumentHandlowy[] dokumenty, string symbol, object parametry, HandlerSet handlerSet);
    }

    /// <summary>Makes corrections and child documents in the session and records parent and child.</summary>
    public class RelacjeService : IRelacjeService
    {
        private readonly HandelModule _hm;

        public RelacjeService(Session session) { _hm = HandelModule.GetInstance(session); }

        /// <summary>A correction of each document, with copies of its lines.</summary>
        public IEnumerable<DokumentHandlowy> NowaKorekta(DokumentHandlowy[] dokumenty) => dokumenty.Select(d =>
        {
            var korekta = Nowy(d, d.Definicja.DefinicjaKorekty ?? d.Definicja, d.Magazyn, d.Pozycje);
            korekta.DokumentKorygowany = d;
            _hm.RelacjeHandlowe.AddRow(new RelacjaHandlowa.Korekty(d, korekta));
            return korekta;
        }).ToArray();

        /// <summary>A child document of the definition with the symbol, with the lines the callbacks choose.</summary>
        public IEnumerable<DokumentHandlowy> NowyPodrzednyIndywidualny(DokumentHandlowy[] dokumenty, string symbol, object parametry, HandlerSet handlerSet) => dokumenty.Select(d =>
        {
            var definicja = _hm.DefDokHandlowych.WgSymbolu[symbol] ?? throw new InvalidOperationException($"Nieznaleziona definicja dokumentu: '{symbol}'.");
            var docelowy = new DokumentDocelowy(d.Pozycje, d.Magazyn);
            if (d.Definicja.RelacjaKopiowaniaDefinicja?.Zachowanie.WyborPozycji != WyborPozycjiDlaRelacji.Brak)
                handlerSet?.WybierzPozycjeCallback?.Invoke(docelowy);
            var context = Context.Empty.Clone(_hm.Session);
            context.Set(docelowy);
            var magazyn = handlerSet?.WybierzMagazynCallback?.Invoke(context) ?? d.Magazyn;
            var podrzedny = Nowy(d, definicja, magazyn, docelowy.Wybrane);
            _hm.RelacjeHandlowe.AddRow(new RelacjaHandlowa.Kopiowania(d.Definicja.RelacjaKopiowaniaDefinicja, d, podrzedny));
            return podrzedny;
        }).ToArray();

        private DokumentHandlowy Nowy(DokumentHandlowy d, DefDokHandlowego definicja, Magazyn magazyn, IEnumerable<PozycjaDokHandlowego> pozycje)
        {
            var nowy = new DokumentHandlowy { Definicja = definicja };
            _hm.DokHandlowe.AddRow(nowy);
            nowy.Magazyn = magazyn;
            nowy.Kontrahent = d.Kontrahent;
            nowy.Odbiorca = d.Odbiorca;
            nowy.BruttoCy = new Currency(0, d.BruttoCy.Symbol);
            nowy.Data = d.Data;
            nowy.DataOperacji = d.DataOperacji;
            foreach (var p in pozycje.OrderBy(p => p.Lp).ToList())
            {
                var kopia = new PozycjaDokHandlowego(nowy);
                _hm.PozycjeDokHan.AddRow(kopia);
                kopia.Towar = p.Towar;
                kopia.Ilosc = p.Ilosc;
                kopia.Cena = p.Cena;
                kopia.Rabat = p.Rabat;
            }
            return nowy;
        }
    }
}
