namespace enova365.DalviVio.UI.Models.Tools
{
    public static class ImplementationNotesGenerator
    {
        public const string ApiLogin = @"Przykład: 

`{
    ""username"": ""Administrator"", 
    ""password"": """", 
    ""token_name"": ""DalviVio""
}`

- **username**: nazwa operatora
- **password**: hasło operatora
- **token_name**: nazwa (kod, identyfikator token) tokenu aplikacyjnego [Opcje > Systemowe > Tokeny aplikacyjne]";

        public const string ApiParameters = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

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
- **feature.NAZWA_CECHY**: filtr po cechach";

        public const string ApiParametersGetUstawienia = @"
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

`{ ""body"": ""[{\""property\"": \""DefDokHandlowych\""}, {\""property\"": \""DefDokHandlowych.kategoria\"", \""relation\"": \""IN\"", \""value\"": [2, 4]}]"" }`";

        public const string WydrukBase64 = @"Przykład: 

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

### UWAGA! Niestandardowe wzorce nie mogą pobierać parametrów z kontekstu. Należy w definicji wzorca ustawić wartości domyślne.";

        public const string WydrukByTemplateBase64 = @"Przykład: 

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

### UWAGA! Niestandardowe wzorce nie mogą pobierać parametrów z kontekstu. Należy w definicji wzorca ustawić wartości domyślne.";

        public const string ApiDokHandlowe = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[{ \""id\"": null, \""guid\"": null, \""definicja_symbol\"": \""ZO\"", \""magazyn_nazwa\"": \""Firma\"", \""magazyn_do_nazwa\"": null, \""kontrahent\"": { \""id\"": null, \""guid\"": null, \""kod\"": \""string\"", \""nip\"": null, \""nazwa\"": \""string\"", \""adres\"": { \""kod_kraju\"": \""PL\"", \""ulica\"": \""string\"", \""nr_domu\"": \""string\"", \""nr_lokalu\"": \""string\"", \""kod_pocztowy\"": \""string\"", \""miejscowosc\"": \""string\"", \""poczta\"": \""string\"", \""telefon\"": \""string\"", \""wojewodztwo\"": \""wielkopolskie\"" }, \""adres_do_korespondencji\"": { \""kod_kraju\"": \""PL\"", \""ulica\"": \""string\"", \""nr_domu\"": \""string\"", \""nr_lokalu\"": \""string\"", \""kod_pocztowy\"": \""string\"", \""miejscowosc\"": \""string\"", \""poczta\"": \""string\"", \""telefon\"": \""string\"", \""wojewodztwo\"": \""wielkopolskie\"" }, \""email\"": \""string\"", \""note\"": \""string\"", \""blokada\"": false, \""features\"": null }, \""odbiorca\"": { \""id\"": null, \""guid\"": null, \""kod\"": \""string\"", \""nip\"": null, \""nazwa\"": \""string\"", \""adres\"": { \""kod_kraju\"": \""PL\"", \""ulica\"": \""string\"", \""nr_domu\"": \""string\"", \""nr_lokalu\"": \""string\"", \""kod_pocztowy\"": \""string\"", \""miejscowosc\"": \""string\"", \""poczta\"": \""string\"", \""telefon\"": \""string\"", \""wojewodztwo\"": \""wielkopolskie\"" }, \""adres_do_korespondencji\"": { \""kod_kraju\"": \""PL\"", \""ulica\"": \""string\"", \""nr_domu\"": \""string\"", \""nr_lokalu\"": \""string\"", \""kod_pocztowy\"": \""string\"", \""miejscowosc\"": \""string\"", \""poczta\"": \""string\"", \""telefon\"": \""string\"", \""wojewodztwo\"": \""wielkopolskie\"" }, \""email\"": \""string\"", \""note\"": \""string\"", \""blokada\"": false, \""features\"": null }, \""dane_kontrahenta\"": null, \""dane_odbiorcy\"": null, \""data\"": \""2023-11-01\"", \""data_operacji\"": null, \""obcy_numer\"": null, \""osoba\"": null, \""opis\"": null, \""note\"": null, \""pozycje\"": [{ \""id\"": null, \""dokument_id\"": null, \""lp\"": null, \""towar\"": { \""id\"": 0}, \""ilosc\"": 1, \""jednostka\"": null, \""cena\"": 1, \""definicja_stawki_stawka_procent\"": 23, \""rabat\"": 0, \""kwota_rabatu\"": 0, \""pelna_nazwa\"": null, \""waluta\"": \""PLN\"", \""features\"": null }], \""waluta\"": null, \""wartosc\"": 0, \""rabat\"": 0, \""kwota_rabatu\"": 0, \""sposob_zaplaty_id\"": null, \""stan\"": null, \""nazwa_drukarki_fiskalnej\"": null, \""korekta\"": false, \""dokument_korygowany_id\"": null, \""dokument_nadrzedny_id\"": null, \""features\"": null }]"" }`

- **id**: jeżeli wprowadzone, to nastąpi aktualizacja zamiast dodawania nowego obiektu
- **guid**: jeżeli wprowadzone, i zostanie znaleziony obiekt, to nastąpi aktualizacja zamiast dodawania nowego obiektu
- **stan**: odpowiednik enum'a Soneta.Handel.StanDokumentuHandlowego
- **kontrahent.id**: jeżeli wprowadzone, to zostanie namierzony po ID; jeżeli nie wprowadzone, to zostanie namierzony po NIPie; jeżeli nie podano NIPu, podstawiony zostanie Incydentalny; jeżeli podano NIP, zostanie dodany nowy kontrahent";

        public const string ApiDokumentHandlowyWaluta = @"Przykład: 

`{ \""id\"": 0, \""waluta\"": \""PLN\"", \""cena_feature_name\"": \""\""`";

        public const string ApiPozycjeDokHanCenaFromFeature = @"Przykład: 

`{ \""dokument_id\"": 0, \""cena_feature_name\"": \""\""`";

        public const string ApiKontrahenci = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[{ \""id\"": null, \""guid\"": null, \""kod\"": null, \""nip\"": \""string\"", \""nazwa\"": \""string\"", \""adres\"": { \""kod_kraju\"": \""PL\"", \""ulica\"": \""string\"", \""nr_domu\"": \""string\"", \""nr_lokalu\"": \""string\"", \""kod_pocztowy\"": \""string\"", \""miejscowosc\"": \""string\"", \""poczta\"": \""string\"", \""telefon\"": \""string\"", \""wojewodztwo\"": \""wielkopolskie\"" }, \""adres_do_korespondencji\"": { \""kod_kraju\"": \""PL\"", \""ulica\"": \""string\"", \""nr_domu\"": \""string\"", \""nr_lokalu\"": \""string\"", \""kod_pocztowy\"": \""string\"", \""miejscowosc\"": \""string\"", \""poczta\"": \""string\"", \""telefon\"": \""string\"", \""wojewodztwo\"": \""wielkopolskie\"" }, \""email\"": \""string\"", \""note\"": \""string\"", \""blokada\"": false, \""features\"": null }]"" }`

Przykład dla GUS-BIR (wszystkie pola oprócz **nip** są opcjonalne): 

`{ ""body"": ""[{ \""nip\"": \""string\"", \""kod\"": null, \""note\"": null, \""features\"": null }]"" }`

- **id**: jeżeli wprowadzone, to nastąpi aktualizacja zamiast dodawania nowego obiektu
- **guid**: jeżeli wprowadzone, i zostanie znaleziony obiekt, to nastąpi aktualizacja zamiast dodawania nowego obiektu
- **nip**: jeżeli wprowadzono tylko NIP, to nastąpi próba pobrania danych z GUS-BIR";

        public const string ApiKontaktyOsoby = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[{ \""id\"": null, \""guid\"": null, \""kontrahent_id\"": 0, \""imie\"": \""string\"", \""nazwisko\"": \""string\"", \""stanowisko\"": \""string\"", \""email\"": \""string\"", \""adres\"": { \""kod_kraju\"": \""PL\"", \""ulica\"": \""string\"", \""nr_domu\"": \""string\"", \""nr_lokalu\"": \""string\"", \""kod_pocztowy\"": \""string\"", \""miejscowosc\"": \""string\"", \""poczta\"": \""string\"", \""telefon\"": \""string\"", \""wojewodztwo\"": \""wielkopolskie\"" }, \""features\"": null }]"" }`

- **id**: jeżeli wprowadzone, to nastąpi aktualizacja zamiast dodawania nowego obiektu
- **guid**: jeżeli wprowadzone, i zostanie znaleziony obiekt, to nastąpi aktualizacja zamiast dodawania nowego obiektu";

        public const string DeleteIdArray = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[1,2,3]"" }`";

        public const string ApiPozycjeDokHan = @"**Wartość body musi być stringiem, a nie ""czystym"" JSONem.**

Przykład: 

`{ ""body"": ""[{ \""id\"": null, \""dokument_id\"": null, \""lp\"": null, \""towar\"": { \""id\"": 0 }, \""ilosc\"": 1, \""jednostka\"": null, \""cena\"": 1, \""definicja_stawki_stawka_procent\"": 23, \""rabat\"": 0, \""kwota_rabatu\"": 0, \""pelna_nazwa\"": null, \""features\"": null }]"" }`

- **id**: jeżeli wprowadzone, to nastąpi aktualizacja zamiast dodawania nowej pozycji dokumentu";

        public const string Plik = @"Przykład: 

`{
    ""path"": ""pridarex/example.json"", 
    ""asBase64"": false
}`

- **path**: ścieżka do pliku w konfiguracji
- **asBase64**: czy plik ma być zwrócony jako base64";

        public const string GetAttachment = @"Przykład: 

`{
    ""tableName"": ""DokumentHandlowy"", 
    ""id"": 0,
    ""fileName"": ""attachment-1.png"",
    ""asBase64"": false
}`

- **tableName**: nazwa tabeli enova365
- **id**: ID obiektu
- **fileName**: nazwa załącznika obiektu
- **asBase64**: czy plik ma być zwrócony jako base64";

        public const string InsertAttachment = @"Przykład: 

`{
    ""tableName"": ""DokumentHandlowy"", 
    ""id"": 0,
    ""fileName"": ""attachment-1.png"",
    ""rawDataBase64"": null
}`

- **tableName**: nazwa tabeli enova365
- **id**: ID obiektu
- **fileName**: nazwa załącznika obiektu
- **rawDataBase64**: zawartość załącznika w base64";

        public const string InvokeExternalDllAction = @"Przykład: 

`{ ""body"": ""{ \""dllName\"": null, \""serviceName\"": null, \""methodName\"": null, \""methodArgs\"": [{ \""name\"": \""param1\"", \""typeName\"": \""System.String\"", \""value\"": null }] }"" }`

- **dllName**: nazwa zewnętrznej DLL
- **serviceName**: nazwa klasy zawierającej metodę do wywołania
- **methodName**: nazwa metody do wywołania
- **methodArgs**: parametry metody do wywołania";
    }
}
