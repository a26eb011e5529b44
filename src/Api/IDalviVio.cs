using System.Collections.Generic;
using enova365.DalviVio.UI.Models.Api;
using enova365.DalviVio.UI.Models.Body;
using enova365.DalviVio.UI.Models.Tools;
using Soneta.Types.DynamicApi;

namespace enova365.DalviVio.UI.Api
{
    /// <summary>
    /// Dynamic API !DalviVio
    /// </summary>
    public interface IDalviVio
    {
        /// <summary>
        /// pobranie informacji o systemie
        /// </summary>
        [DynamicApiMethod("GET", "SystemInfo", Summary = "pobranie informacji o systemie")]
        string SystemInfo();
        /// <summary>
        /// logowanie - pobranie tokenu
        /// </summary>
        [DynamicApiMethod("POST", "Login", Summary = "logowanie - pobranie tokenu aplikacyjnego operatora", ImplementationNotes = @"Przykład: 

`{
    ""username"": ""Administrator"", 
    ""password"": """", 
    ""token_name"": ""DalviVio""
}`

- **username**: nazwa operatora
- **password**: hasło operatora
- **token_name**: nazwa (kod, identyfikator token) tokenu aplikacyjnego [Opcje > Systemowe > Tokeny aplikacyjne]")]
        ApiAppToken Login(ApiLogin credentials);
        [DynamicApiMethod("POST", "TestConnect", Summary = "Sprawdzenie ważności połączenia", ImplementationNotes = @"")]
        string TestConnect();
        [DynamicApiMethod("POST", "GetDokHandlowe", Summary = "pobieranie listy dokumentów handlowych", ImplementationNotes = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[{\""property\"": \""definicja_symbol\"", \""relation\"": \""=\"", \""value\"": \""ZO\"", \""is_or_logic\"": true}]"" }`

- **property**: nazwa pola
- **relation**: relacja parametru [ ""="", ""!="", "">"", ""<"", "">="", ""<="", ""LIKE"", ""IN"" ]
- **value**: może też być tablicą dla relacji 'IN'
- **is_or_logic**: domyślnie wszystkie parametry są w logice AND, można je pogrupować na grupę OR i grupę AND
- **is_clear_value**: z wartości zostaną usunięte spacje i myślniki
- **is_parse_to_int**: wartość, która jest stringiem zostanie zamieniona na liczbę

Specjalne wartości **property**:
- **skip**: pomiń n rekordów (offset)
- **take**: pobierz n rekordów (limit)
- **with_features**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**)
- **with_featuresNotNull**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**), jeżeli mają ustawioną wartość
- **with_positions**: można pominąć pobieranie pozycji dokumentów przekazując 0 w celach optymalizacyjnych
- **feature.NAZWA_CECHY**: filtr po cechach")]
        ApiListWithCount<ApiDokumentHandlowy> GetDokHandlowe(ApiBody body);
        [DynamicApiMethod("POST", "GetDokumentHandlowy", Summary = "pobieranie pojedynczego dokumentu handlowego")]
        ApiDokumentHandlowy GetDokumentHandlowy(int id);
        [DynamicApiMethod("POST", "InsertUpdateDokHandlowe", Summary = "dodawanie/aktualizacja dokumentów handlowych", ImplementationNotes = "**Wartość body musi być stringiem, a nie \"czystym\" JSONem.**\r\n" +
    "\r\n" +
    "Przykład: \r\n" +
    "\r\n" +
    "`{ \"body\": \"[{ \\\"id\\\": null, \\\"guid\\\": null, \\\"definicja_symbol\\\": \\\"ZO\\\", \\\"magazyn_nazwa\\\": \\\"Firma\\\", \\\"magazyn_do_nazwa\\\": null, \\\"kontrahent\\\": { \\\"id\\\": null, \\\"guid\\\": null, \\\"kod\\\": \\\"string\\\", \\\"nip\\\": null, \\\"nazwa\\\": \\\"string\\\", \\\"adres\\\": { \\\"kod_kraju\\\": \\\"PL\\\", \\\"ulica\\\": \\\"string\\\", \\\"nr_domu\\\": \\\"string\\\", \\\"nr_lokalu\\\": \\\"string\\\", \\\"kod_pocztowy\\\": \\\"string\\\", \\\"miejscowosc\\\": \\\"string\\\", \\\"poczta\\\": \\\"string\\\", \\\"telefon\\\": \\\"string\\\", \\\"wojewodztwo\\\": \\\"wielkopolskie\\\" }, \\\"adres_do_korespondencji\\\": { \\\"kod_kraju\\\": \\\"PL\\\", \\\"ulica\\\": \\\"string\\\", \\\"nr_domu\\\": \\\"string\\\", \\\"nr_lokalu\\\": \\\"string\\\", \\\"kod_pocztowy\\\": \\\"string\\\", \\\"miejscowosc\\\": \\\"string\\\", \\\"poczta\\\": \\\"string\\\", \\\"telefon\\\": \\\"string\\\", \\\"wojewodztwo\\\": \\\"wielkopolskie\\\" }, \\\"email\\\": \\\"string\\\", \\\"note\\\": \\\"string\\\", \\\"blokada\\\": false, \\\"features\\\": null }, \\\"odbiorca\\\": { \\\"id\\\": null, \\\"guid\\\": null, \\\"kod\\\": \\\"string\\\", \\\"nip\\\": null, \\\"nazwa\\\": \\\"string\\\", \\\"adres\\\": { \\\"kod_kraju\\\": \\\"PL\\\", \\\"ulica\\\": \\\"string\\\", \\\"nr_domu\\\": \\\"string\\\", \\\"nr_lokalu\\\": \\\"string\\\", \\\"kod_pocztowy\\\": \\\"string\\\", \\\"miejscowosc\\\": \\\"string\\\", \\\"poczta\\\": \\\"string\\\", \\\"telefon\\\": \\\"string\\\", \\\"wojewodztwo\\\": \\\"wielkopolskie\\\" }, \\\"adres_do_korespondencji\\\": { \\\"kod_kraju\\\": \\\"PL\\\", \\\"ulica\\\": \\\"string\\\", \\\"nr_domu\\\": \\\"string\\\", \\\"nr_lokalu\\\": \\\"string\\\", \\\"kod_pocztowy\\\": \\\"string\\\", \\\"miejscowosc\\\": \\\"string\\\", \\\"poczta\\\": \\\"string\\\", \\\"telefon\\\": \\\"string\\\", \\\"wojewodztwo\\\": \\\"wielkopolskie\\\" }, \\\"email\\\": \\\"string\\\", \\\"note\\\": \\\"string\\\", \\\"blokada\\\": false, \\\"features\\\": null }, \\\"dane_kontrahenta\\\": null, \\\"dane_odbiorcy\\\": null, \\\"data\\\": \\\"2023-11-01\\\", \\\"data_operacji\\\": null, \\\"obcy_numer\\\": null, \\\"osoba\\\": null, \\\"opis\\\": null, \\\"note\\\": null, \\\"pozycje\\\": [{ \\\"id\\\": null, \\\"dokument_id\\\": null, \\\"lp\\\": null, \\\"towar\\\": { \\\"id\\\": 0}, \\\"ilosc\\\": 1, \\\"jednostka\\\": null, \\\"cena\\\": 1, \\\"definicja_stawki_stawka_procent\\\": 23, \\\"rabat\\\": 0, \\\"kwota_rabatu\\\": 0, \\\"pelna_nazwa\\\": null, \\\"waluta\\\": \\\"PLN\\\", \\\"features\\\": null }], \\\"waluta\\\": null, \\\"wartosc\\\": 0, \\\"rabat\\\": 0, \\\"kwota_rabatu\\\": 0, \\\"sposob_zaplaty_id\\\": null, \\\"stan\\\": null, \\\"nazwa_drukarki_fiskalnej\\\": null, \\\"korekta\\\": false, \\\"dokument_korygowany_id\\\": null, \\\"dokument_nadrzedny_id\\\": null, \\\"features\\\": null }]\" }`\r\n" +
    "\r\n" +
    "- **id**: jeżeli wprowadzone, to nastąpi aktualizacja zamiast dodawania nowego obiektu\r\n" +
    "- **guid**: jeżeli wprowadzone, i zostanie znaleziony obiekt, to nastąpi aktualizacja zamiast dodawania nowego obiektu\r\n" +
    "- **stan**: odpowiednik enum'a Soneta.Handel.StanDokumentuHandlowego\r\n" +
    "- **kontrahent.id**: jeżeli wprowadzone, to zostanie namierzony po ID; jeżeli nie wprowadzone, to zostanie namierzony po NIPie; jeżeli nie podano NIPu, podstawiony zostanie Incydentalny; jeżeli podano NIP, zostanie dodany nowy kontrahent")]
        OperationStatus InsertUpdateDokHandlowe(ApiBody body);
        [DynamicApiMethod("POST", "UpdateDokumentHandlowyWaluta", Summary = "aktualizacja waluty dokumentu handlowego", ImplementationNotes = @"Przykład: 

`{ \""id\"": 0, \""waluta\"": \""PLN\"", \""cena_feature_name\"": \""\""`")]
        OperationStatus UpdateDokumentHandlowyWaluta(ApiBodyUpdateDokumentHandlowyWaluta body);
        [DynamicApiMethod("POST", "SetPozycjeDokHanCenaFromFeature", Summary = "przywrócenie cen pozycji dokumentu handlowego z cechy", ImplementationNotes = @"Przykład: 

`{ \""dokument_id\"": 0, \""cena_feature_name\"": \""\""`")]
        OperationStatus SetPozycjeDokHanCenaFromFeature(ApiBodySetPozycjeDokHanCenaFromFeature body);
        [DynamicApiMethod("POST", "DeleteDokHandlowe", Summary = "usuwanie dokumentów handlowych", ImplementationNotes = "**Wartość body musi być stringiem, a nie \"czystym\" JSONem.**\r\n" +
    "\r\n" +
    "Przykład: \r\n" +
    "\r\n" +
    "`{ \"body\": \"[1,2,3]\" }`")]
        OperationStatus DeleteDokHandlowe(ApiBody body);
        [DynamicApiMethod("POST", "GetDokumentHandlowyWydrukBase64", Summary = "pobieranie wydruku pojedynczego dokumentu handlowego w base64 na podstawie parametrów", ImplementationNotes = @"Przykład: 

`{
    ""id"": 1, 
    ""type"": 0, 
    ""templateType"": 0, 
    ""templateFileName"": ""handel\\sprzedaz.aspx"",
    ""paramDuplikat"": false,
    ""paramIloscKopii"": 0,
    ""paramOryginal"": false,
    ""paramRabat"": false,
    ""paramWgCen"": false,
    ""cultureInfo"": ""pl-PL""
}`

- **id**: ID dokumentu handlowego
- **type**: typ wydruku [ PDF = 0, XLSX = 1, XLS = 2, CSV = 3, DOCX = 4, RTF = 5, TXT = 6, HTML = 7, MHT = 8, PNG = 9 ]
- **templateType**: typ szablonu wydruku [ 0 - ASPX, 1 - REPX/DOTX ]
- **templateFileName**: ścieżka do wydruku
- **paramDuplikat**: parametr 'Duplikat' dla ASPX i REPX
- **paramIloscKopii**: parametr 'Ilość kopii' dla ASPX i REPX
- **paramOryginal**: parametr 'Oryginał' dla ASPX
- **paramRabat**: parametr 'Drukuj rabat' dla ASPX i REPX
- **paramWgCen**: parametr 'Wg cen' dla REPX
- **cultureInfo**: ustawienia języka dla REPX (np. dla angielskiej wersji 'en-US')

**templateFileName:** Jeśli standardowy wzorzec ASPX, to np. **'handel\sprzedaz.aspx'**, a jeśli niestandardowy wzorzec ASPX to np.: **'aspx\nazwa-wydruku.aspx'**<br>Jeśli standardowy wzorzec REPX/DOTX, to np. **'Sprzedaz.repx'**, a jeśli niestandardowy wzorzec REPX/DOTX to należy podać ścieżkę relatywną do XtraReports\Wzorce użytkownika\, np.: **'handel\dokhandlowe\Sprzedaz.repx'**

### UWAGA! Niestandardowe wzorce nie mogą pobierać parametrów z kontekstu. Należy w definicji wzorca ustawić wartości domyślne.")]
        string GetDokumentHandlowyWydrukBase64(ApiBodyGetDokumentHandlowyWydrukBase64 body);
        [DynamicApiMethod("POST", "GetDokumentHandlowyWydrukByTemplateBase64", Summary = "pobieranie wydruku pojedynczego dokumentu handlowego w base64 na podstawie szablonu wydruku", ImplementationNotes = @"Przykład: 

`{
    ""id"": 1, 
    ""template_id"": 0
}`

- **id**: ID dokumentu handlowego
- **template_id**: ID szablonu wydruku; szablony muszą być zdefiniowane w pliku api-document-templates.xml (Systemowe > Pliki, w głównym katalogu, rozszerzenie musi być xml, mimo, że jest to json)

Przykładowy plik api-document-templates.xml: 

`[
    {
        ""id"": 1,
        ""name"": ""FV"",
        ""type"": ""PDF"",
        ""pdf_type"": 1,
        ""pdf_template_file_name"": ""Sprzedaz.repx"",
        ""pdf_param_duplikat"": false,
        ""pdf_param_ilosc_kopii"": 0,
        ""pdf_param_oryginal"": true,
        ""pdf_param_rabat"": true,
        ""pdf_param_wg_cen"": false,
        ""pdf_culture_info"": null
    }
]`

### UWAGA! Niestandardowe wzorce nie mogą pobierać parametrów z kontekstu. Należy w definicji wzorca ustawić wartości domyślne.")]
        string GetDokumentHandlowyWydrukByTemplateBase64(ApiBodyGetDokumentHandlowyWydrukByTemplateBase64 body);
        [DynamicApiMethod("POST", "InsertUpdatePozycjeDokHan", Summary = "dodawanie/aktualizacja pozycji dokumentów handlowych", ImplementationNotes = "**Wartość body musi być stringiem, a nie \"czystym\" JSONem.**\r\n" +
    "\r\n" +
    "Przykład: \r\n" +
    "\r\n" +
    "`{ \"body\": \"[{ \\\"id\\\": null, \\\"dokument_id\\\": null, \\\"lp\\\": null, \\\"towar\\\": { \\\"id\\\": 0 }, \\\"ilosc\\\": 1, \\\"jednostka\\\": null, \\\"cena\\\": 1, \\\"definicja_stawki_stawka_procent\\\": 23, \\\"rabat\\\": 0, \\\"kwota_rabatu\\\": 0, \\\"pelna_nazwa\\\": null, \\\"features\\\": null }]\" }`\r\n" +
    "\r\n" +
    "- **id**: jeżeli wprowadzone, to nastąpi aktualizacja zamiast dodawania nowej pozycji dokumentu")]
        OperationStatus InsertUpdatePozycjeDokHan(ApiBody body);
        [DynamicApiMethod("POST", "DeletePozycjeDokHan", Summary = "usuwanie pozycji dokumentów handlowych", ImplementationNotes = "**Wartość body musi być stringiem, a nie \"czystym\" JSONem.**\r\n" +
    "\r\n" +
    "Przykład: \r\n" +
    "\r\n" +
    "`{ \"body\": \"[1,2,3]\" }`")]
        OperationStatus DeletePozycjeDokHan(ApiBody body);
        [DynamicApiMethod("POST", "GetTowary", Summary = "pobieranie listy towarów", ImplementationNotes = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[{\""property\"": \""definicja_symbol\"", \""relation\"": \""=\"", \""value\"": \""ZO\"", \""is_or_logic\"": true}]"" }`

- **property**: nazwa pola
- **relation**: relacja parametru [ ""="", ""!="", "">"", ""<"", "">="", ""<="", ""LIKE"", ""IN"" ]
- **value**: może też być tablicą dla relacji 'IN'
- **is_or_logic**: domyślnie wszystkie parametry są w logice AND, można je pogrupować na grupę OR i grupę AND
- **is_clear_value**: z wartości zostaną usunięte spacje i myślniki
- **is_parse_to_int**: wartość, która jest stringiem zostanie zamieniona na liczbę

Specjalne wartości **property**:
- **skip**: pomiń n rekordów (offset)
- **take**: pobierz n rekordów (limit)
- **with_features**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**)
- **with_featuresNotNull**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**), jeżeli mają ustawioną wartość
- **with_positions**: można pominąć pobieranie pozycji dokumentów przekazując 0 w celach optymalizacyjnych
- **feature.NAZWA_CECHY**: filtr po cechach")]
        ApiListWithCount<ApiTowar> GetTowary(ApiBody body);
        [DynamicApiMethod("POST", "GetTowar", Summary = "pobieranie pojedynczego towaru")]
        ApiTowar GetTowar(int id);
        [DynamicApiMethod("POST", "GetCenyGrupowe", Summary = "pobieranie listy cen grupowych", ImplementationNotes = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[{\""property\"": \""definicja_symbol\"", \""relation\"": \""=\"", \""value\"": \""ZO\"", \""is_or_logic\"": true}]"" }`

- **property**: nazwa pola
- **relation**: relacja parametru [ ""="", ""!="", "">"", ""<"", "">="", ""<="", ""LIKE"", ""IN"" ]
- **value**: może też być tablicą dla relacji 'IN'
- **is_or_logic**: domyślnie wszystkie parametry są w logice AND, można je pogrupować na grupę OR i grupę AND
- **is_clear_value**: z wartości zostaną usunięte spacje i myślniki
- **is_parse_to_int**: wartość, która jest stringiem zostanie zamieniona na liczbę

Specjalne wartości **property**:
- **skip**: pomiń n rekordów (offset)
- **take**: pobierz n rekordów (limit)
- **with_features**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**)
- **with_featuresNotNull**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**), jeżeli mają ustawioną wartość
- **with_positions**: można pominąć pobieranie pozycji dokumentów przekazując 0 w celach optymalizacyjnych
- **feature.NAZWA_CECHY**: filtr po cechach")]
        List<ApiCenaGrupowa> GetCenyGrupowe(ApiBody body);
        [DynamicApiMethod("POST", "GetKursyWalut", Summary = "pobieranie kursów walut", ImplementationNotes = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[{\""property\"": \""definicja_symbol\"", \""relation\"": \""=\"", \""value\"": \""ZO\"", \""is_or_logic\"": true}]"" }`

- **property**: nazwa pola
- **relation**: relacja parametru [ ""="", ""!="", "">"", ""<"", "">="", ""<="", ""LIKE"", ""IN"" ]
- **value**: może też być tablicą dla relacji 'IN'
- **is_or_logic**: domyślnie wszystkie parametry są w logice AND, można je pogrupować na grupę OR i grupę AND
- **is_clear_value**: z wartości zostaną usunięte spacje i myślniki
- **is_parse_to_int**: wartość, która jest stringiem zostanie zamieniona na liczbę

Specjalne wartości **property**:
- **skip**: pomiń n rekordów (offset)
- **take**: pobierz n rekordów (limit)
- **with_features**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**)
- **with_featuresNotNull**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**), jeżeli mają ustawioną wartość
- **with_positions**: można pominąć pobieranie pozycji dokumentów przekazując 0 w celach optymalizacyjnych
- **feature.NAZWA_CECHY**: filtr po cechach")]
        ApiListWithCount<ApiKursWaluty> GetKursyWalut(ApiBody body);
        [DynamicApiMethod("POST", "GetKontrahenci", Summary = "pobieranie listy kontrahentów", ImplementationNotes = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[{\""property\"": \""definicja_symbol\"", \""relation\"": \""=\"", \""value\"": \""ZO\"", \""is_or_logic\"": true}]"" }`

- **property**: nazwa pola
- **relation**: relacja parametru [ ""="", ""!="", "">"", ""<"", "">="", ""<="", ""LIKE"", ""IN"" ]
- **value**: może też być tablicą dla relacji 'IN'
- **is_or_logic**: domyślnie wszystkie parametry są w logice AND, można je pogrupować na grupę OR i grupę AND
- **is_clear_value**: z wartości zostaną usunięte spacje i myślniki
- **is_parse_to_int**: wartość, która jest stringiem zostanie zamieniona na liczbę

Specjalne wartości **property**:
- **skip**: pomiń n rekordów (offset)
- **take**: pobierz n rekordów (limit)
- **with_features**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**)
- **with_featuresNotNull**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**), jeżeli mają ustawioną wartość
- **with_positions**: można pominąć pobieranie pozycji dokumentów przekazując 0 w celach optymalizacyjnych
- **feature.NAZWA_CECHY**: filtr po cechach")]
        ApiListWithCount<ApiKontrahent> GetKontrahenci(ApiBody body);
        [DynamicApiMethod("POST", "GetKontrahent", Summary = "pobieranie pojedynczego kontrahenta")]
        ApiKontrahent GetKontrahent(int id);
        [DynamicApiMethod("POST", "InsertUpdateKontrahenci", Summary = "dodawanie/aktualizacja kontrahentów", ImplementationNotes = "**Wartość body musi być stringiem, a nie \"czystym\" JSONem.**\r\n" +
    "\r\n" +
    "Przykład: \r\n" +
    "\r\n" +
    "`{ \"body\": \"[{ \\\"id\\\": null, \\\"guid\\\": null, \\\"kod\\\": null, \\\"nip\\\": \\\"string\\\", \\\"nazwa\\\": \\\"string\\\", \\\"adres\\\": { \\\"kod_kraju\\\": \\\"PL\\\", \\\"ulica\\\": \\\"string\\\", \\\"nr_domu\\\": \\\"string\\\", \\\"nr_lokalu\\\": \\\"string\\\", \\\"kod_pocztowy\\\": \\\"string\\\", \\\"miejscowosc\\\": \\\"string\\\", \\\"poczta\\\": \\\"string\\\", \\\"telefon\\\": \\\"string\\\", \\\"wojewodztwo\\\": \\\"wielkopolskie\\\" }, \\\"adres_do_korespondencji\\\": { \\\"kod_kraju\\\": \\\"PL\\\", \\\"ulica\\\": \\\"string\\\", \\\"nr_domu\\\": \\\"string\\\", \\\"nr_lokalu\\\": \\\"string\\\", \\\"kod_pocztowy\\\": \\\"string\\\", \\\"miejscowosc\\\": \\\"string\\\", \\\"poczta\\\": \\\"string\\\", \\\"telefon\\\": \\\"string\\\", \\\"wojewodztwo\\\": \\\"wielkopolskie\\\" }, \\\"email\\\": \\\"string\\\", \\\"note\\\": \\\"string\\\", \\\"blokada\\\": false, \\\"features\\\": null }]\" }`\r\n" +
    "\r\n" +
    "Przykład dla GUS-BIR (wszystkie pola oprócz **nip** są opcjonalne): \r\n" +
    "\r\n" +
    "`{ \"body\": \"[{ \\\"nip\\\": \\\"string\\\", \\\"kod\\\": null, \\\"note\\\": null, \\\"features\\\": null }]\" }`\r\n" +
    "\r\n" +
    "- **id**: jeżeli wprowadzone, to nastąpi aktualizacja zamiast dodawania nowego obiektu\r\n" +
    "- **guid**: jeżeli wprowadzone, i zostanie znaleziony obiekt, to nastąpi aktualizacja zamiast dodawania nowego obiektu\r\n" +
    "- **nip**: jeżeli wprowadzono tylko NIP, to nastąpi próba pobrania danych z GUS-BIR")]
        OperationStatus InsertUpdateKontrahenci(ApiBody body);
        [DynamicApiMethod("POST", "GetKontaktyOsoby", Summary = "pobieranie listy osób kontaktowych", ImplementationNotes = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[{\""property\"": \""definicja_symbol\"", \""relation\"": \""=\"", \""value\"": \""ZO\"", \""is_or_logic\"": true}]"" }`

- **property**: nazwa pola
- **relation**: relacja parametru [ ""="", ""!="", "">"", ""<"", "">="", ""<="", ""LIKE"", ""IN"" ]
- **value**: może też być tablicą dla relacji 'IN'
- **is_or_logic**: domyślnie wszystkie parametry są w logice AND, można je pogrupować na grupę OR i grupę AND
- **is_clear_value**: z wartości zostaną usunięte spacje i myślniki
- **is_parse_to_int**: wartość, która jest stringiem zostanie zamieniona na liczbę

Specjalne wartości **property**:
- **skip**: pomiń n rekordów (offset)
- **take**: pobierz n rekordów (limit)
- **with_features**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**)
- **with_featuresNotNull**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**), jeżeli mają ustawioną wartość
- **with_positions**: można pominąć pobieranie pozycji dokumentów przekazując 0 w celach optymalizacyjnych
- **feature.NAZWA_CECHY**: filtr po cechach")]
        List<ApiKontaktOsoba> GetKontaktyOsoby(ApiBody body);
        [DynamicApiMethod("POST", "GetKontaktOsoba", Summary = "pobieranie pojedynczej osoby kontaktowej")]
        ApiKontaktOsoba GetKontaktOsoba(int id);
        [DynamicApiMethod("POST", "InsertUpdateKontaktyOsoby", Summary = "dodawanie/aktualizacja osoby kontaktowej", ImplementationNotes = "**Wartość body musi być stringiem, a nie \"czystym\" JSONem.**\r\n" +
    "\r\n" +
    "Przykład: \r\n" +
    "\r\n" +
    "`{ \"body\": \"[{ \\\"id\\\": null, \\\"guid\\\": null, \\\"kontrahent_id\\\": 0, \\\"imie\\\": \\\"string\\\", \\\"nazwisko\\\": \\\"string\\\", \\\"stanowisko\\\": \\\"string\\\", \\\"email\\\": \\\"string\\\", \\\"adres\\\": { \\\"kod_kraju\\\": \\\"PL\\\", \\\"ulica\\\": \\\"string\\\", \\\"nr_domu\\\": \\\"string\\\", \\\"nr_lokalu\\\": \\\"string\\\", \\\"kod_pocztowy\\\": \\\"string\\\", \\\"miejscowosc\\\": \\\"string\\\", \\\"poczta\\\": \\\"string\\\", \\\"telefon\\\": \\\"string\\\", \\\"wojewodztwo\\\": \\\"wielkopolskie\\\" }, \\\"features\\\": null }]\" }`\r\n" +
    "\r\n" +
    "- **id**: jeżeli wprowadzone, to nastąpi aktualizacja zamiast dodawania nowego obiektu\r\n" +
    "- **guid**: jeżeli wprowadzone, i zostanie znaleziony obiekt, to nastąpi aktualizacja zamiast dodawania nowego obiektu")]
        OperationStatus InsertUpdateKontaktyOsoby(ApiBody body);
        [DynamicApiMethod("POST", "DeleteKontaktyOsoby", Summary = "usuwanie osób kontaktowych", ImplementationNotes = "**Wartość body musi być stringiem, a nie \"czystym\" JSONem.**\r\n" +
    "\r\n" +
    "Przykład: \r\n" +
    "\r\n" +
    "`{ \"body\": \"[1,2,3]\" }`")]
        OperationStatus DeleteKontaktyOsoby(ApiBody body);
        [DynamicApiMethod("POST", "GetOperators", Summary = "pobieranie listy operatorów", ImplementationNotes = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[{\""property\"": \""definicja_symbol\"", \""relation\"": \""=\"", \""value\"": \""ZO\"", \""is_or_logic\"": true}]"" }`

- **property**: nazwa pola
- **relation**: relacja parametru [ ""="", ""!="", "">"", ""<"", "">="", ""<="", ""LIKE"", ""IN"" ]
- **value**: może też być tablicą dla relacji 'IN'
- **is_or_logic**: domyślnie wszystkie parametry są w logice AND, można je pogrupować na grupę OR i grupę AND
- **is_clear_value**: z wartości zostaną usunięte spacje i myślniki
- **is_parse_to_int**: wartość, która jest stringiem zostanie zamieniona na liczbę

Specjalne wartości **property**:
- **skip**: pomiń n rekordów (offset)
- **take**: pobierz n rekordów (limit)
- **with_features**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**)
- **with_featuresNotNull**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**), jeżeli mają ustawioną wartość
- **with_positions**: można pominąć pobieranie pozycji dokumentów przekazując 0 w celach optymalizacyjnych
- **feature.NAZWA_CECHY**: filtr po cechach")]
        List<ApiOperator> GetOperators(ApiBody body);
        [DynamicApiMethod("POST", "GetFeatureDefinitions", Summary = "pobieranie listy definicji cech", ImplementationNotes = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[{\""property\"": \""definicja_symbol\"", \""relation\"": \""=\"", \""value\"": \""ZO\"", \""is_or_logic\"": true}]"" }`

- **property**: nazwa pola
- **relation**: relacja parametru [ ""="", ""!="", "">"", ""<"", "">="", ""<="", ""LIKE"", ""IN"" ]
- **value**: może też być tablicą dla relacji 'IN'
- **is_or_logic**: domyślnie wszystkie parametry są w logice AND, można je pogrupować na grupę OR i grupę AND
- **is_clear_value**: z wartości zostaną usunięte spacje i myślniki
- **is_parse_to_int**: wartość, która jest stringiem zostanie zamieniona na liczbę

Specjalne wartości **property**:
- **skip**: pomiń n rekordów (offset)
- **take**: pobierz n rekordów (limit)
- **with_features**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**)
- **with_featuresNotNull**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**), jeżeli mają ustawioną wartość
- **with_positions**: można pominąć pobieranie pozycji dokumentów przekazując 0 w celach optymalizacyjnych
- **feature.NAZWA_CECHY**: filtr po cechach")]
        List<ApiFeatureValue> GetFeatureDefinitions(ApiBody body);
        [DynamicApiMethod("POST", "GetDictionaryItems", Summary = "pobieranie elementów słownika", ImplementationNotes = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[{\""property\"": \""definicja_symbol\"", \""relation\"": \""=\"", \""value\"": \""ZO\"", \""is_or_logic\"": true}]"" }`

- **property**: nazwa pola
- **relation**: relacja parametru [ ""="", ""!="", "">"", ""<"", "">="", ""<="", ""LIKE"", ""IN"" ]
- **value**: może też być tablicą dla relacji 'IN'
- **is_or_logic**: domyślnie wszystkie parametry są w logice AND, można je pogrupować na grupę OR i grupę AND
- **is_clear_value**: z wartości zostaną usunięte spacje i myślniki
- **is_parse_to_int**: wartość, która jest stringiem zostanie zamieniona na liczbę

Specjalne wartości **property**:
- **skip**: pomiń n rekordów (offset)
- **take**: pobierz n rekordów (limit)
- **with_features**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**)
- **with_featuresNotNull**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**), jeżeli mają ustawioną wartość
- **with_positions**: można pominąć pobieranie pozycji dokumentów przekazując 0 w celach optymalizacyjnych
- **feature.NAZWA_CECHY**: filtr po cechach")]
        List<ApiDictionaryItem> GetDictionaryItems(ApiBody body);
        [DynamicApiMethod("POST", "GetUstawienia", Summary = "pobieranie konfiguracji", ImplementationNotes = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[{\""property\"": \""definicja_symbol\"", \""relation\"": \""=\"", \""value\"": \""ZO\"", \""is_or_logic\"": true}]"" }`

- **property**: nazwa pola
- **relation**: relacja parametru [ ""="", ""!="", "">"", ""<"", "">="", ""<="", ""LIKE"", ""IN"" ]
- **value**: może też być tablicą dla relacji 'IN'
- **is_or_logic**: domyślnie wszystkie parametry są w logice AND, można je pogrupować na grupę OR i grupę AND
- **is_clear_value**: z wartości zostaną usunięte spacje i myślniki
- **is_parse_to_int**: wartość, która jest stringiem zostanie zamieniona na liczbę

Specjalne wartości **property**:
- **skip**: pomiń n rekordów (offset)
- **take**: pobierz n rekordów (limit)
- **with_features**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**)
- **with_featuresNotNull**: pobierz z wartościami cech wszystkich obiektów (nie trzeba przekazywać **relation** i **value**), jeżeli mają ustawioną wartość
- **with_positions**: można pominąć pobieranie pozycji dokumentów przekazując 0 w celach optymalizacyjnych
- **feature.NAZWA_CECHY**: filtr po cechach
---

Wartości **property** włączające pobranie konkretnych danych (nie trzeba przekazywać **relation** i **value**):
- **Magazyny**: pobranie magazynów
- **DefDokHandlowych**: pobranie definicji dokumentów handlowych
- **Wojewodztwa**: pobranie województw
- **KrajeTbl**: pobranie krajów
- **Waluty**: pobranie walut
- **DefinicjeCen**: pobranie definicji cen
- **DllConfig**: pobranie konfiguracji DLL

Dodatkowe filtry można podać z prefiksem **property**, np. **DefDokHandlowych.kategoria**

Przykład (pobranie definicji dok. han. z kategorii handlowej 2 i 4, tj. Sprzedaż i Zakup): 

`{ ""body"": ""[{\""property\"": \""DefDokHandlowych\""}, {\""property\"": \""DefDokHandlowych.kategoria\"", \""relation\"": \""IN\"", \""value\"": [2, 4]}]"" }`")]
        ApiService GetUstawienia(ApiBody body);
        [DynamicApiMethod("POST", "GetPlik", Summary = "pobieranie pliku", ImplementationNotes = @"Przykład: 

`{
    ""path"": ""pridarex/example.json"", 
    ""asBase64"": false
}`

- **path**: ścieżka do pliku w konfiguracji
- **asBase64**: czy plik ma być zwrócony jako base64")]
        string GetPlik(ApiBodyGetPlik body);
        [DynamicApiMethod("POST", "GetAttachment", Summary = "pobieranie załacznika obiektu", ImplementationNotes = @"Przykład: 

`{
    ""tableName"": ""DokumentHandlowy"", 
    ""id"": 0,
    ""fileName"": ""attachment-1.png"",
    ""asBase64"": false
}`

- **tableName**: nazwa tabeli enova365
- **id**: ID obiektu
- **fileName**: nazwa załącznika obiektu
- **asBase64**: czy plik ma być zwrócony jako base64")]
        string GetAttachment(ApiBodyGetAttachment body);
        [DynamicApiMethod("POST", "InsertAttachment", Summary = "dodawanie załacznika do obiektu", ImplementationNotes = @"Przykład: 

`{
    ""tableName"": ""DokumentHandlowy"", 
    ""id"": 0,
    ""fileName"": ""attachment-1.png"",
    ""rawDataBase64"": null
}`

- **tableName**: nazwa tabeli enova365
- **id**: ID obiektu
- **fileName**: nazwa załącznika obiektu
- **rawDataBase64**: zawartość załącznika w base64")]
        OperationStatus InsertAttachment(ApiBodyInsertAttachment body);
        [DynamicApiMethod("POST", "DeleteAttachments", Summary = "usuwanie załączników", ImplementationNotes = "**Wartość body musi być stringiem, a nie \"czystym\" JSONem.**\r\n" +
    "\r\n" +
    "Przykład: \r\n" +
    "\r\n" +
    "`{ \"body\": \"[1,2,3]\" }`")]
        OperationStatus DeleteAttachments(ApiBody body);
        [DynamicApiMethod("POST", "InvokeExternalDllAction", Summary = "wywołanie metody zewnętrznej DLL", ImplementationNotes = @"Przykład: 

`{ ""body"": ""{ \""dllName\"": null, \""serviceName\"": null, \""methodName\"": null, \""methodArgs\"": [{ \""name\"": \""param1\"", \""typeName\"": \""System.String\"", \""value\"": null }] }"" }`

- **dllName**: nazwa zewnętrznej DLL
- **serviceName**: nazwa klasy zawierającej metodę do wywołania
- **methodName**: nazwa metody do wywołania
- **methodArgs**: parametry metody do wywołania")]
        OperationStatus InvokeExternalDllAction(ApiBody body);
    }
}
