/*
 * Reads lookup lists and filtered product rows from the database named by db.Database, putting
 * that name in front of each table as {Database}.dbo.Table. Each method builds one SQL SELECT
 * whose aliases ('Key', 'Name', 'SKU' and so on) match the properties of the result type. It then
 * hands the SQL to the shared helpers GetAllAsync or GetAllByDataAsync, which return a
 * Transact-wrapped list. Caller values are sent as named parameters, and the filter column names
 * in GetProductsFiltered are checked before they are joined into the SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Text;
using Dapper;

namespace QualeBex.Core
{
    public partial class JTLSQLAccess : SQLAccess
    {
        #region Product
        public static Transact<List<Product>> GetProductsFiltered(SQLConnectionModel db, Dictionary<string, string> filter)
        {
            StringBuilder query = new StringBuilder();
            query.Append($@"
                SELECT 
	                tArtikel.kArtikel AS 'Key',
	                tArtikel.cArtNr AS 'SKU',
	                tArtikelBeschreibung.cName AS 'ProductTitle'
                FROM
	                {db.Database}.dbo.tArtikel
	                LEFT JOIN {db.Database}.dbo.tArtikelBeschreibung ON tArtikel.kArtikel = tArtikelBeschreibung.kArtikel
                WHERE
	                tArtikelBeschreibung.kShop = 0
	                AND tArtikelBeschreibung.kPlattform = 1
	                AND tArtikelBeschreibung.kSprache = 1
                    ");

            DynamicParameters parameters = new DynamicParameters();
            int index = 0;
            filter.Keys.ToList().ForEach(key =>
            {
                // Keys go into the SQL text as they are, so each one must pass IsColumnReference.
                // The first key that fails throws before any query runs.
                if (!IsColumnReference(key))
                    throw new ArgumentException($"Invalid filter column '{key}'.", nameof(filter));

                // Parameter names come from a running counter, which keeps them unique. For
                // example, {"tArtikel.cArtNr": "A1", "tArtikel.kArtikel": "7"} yields "AND
                // tArtikel.cArtNr = @filter0 AND tArtikel.kArtikel = @filter1", with filter0 =
                // "A1" and filter1 = "7".
                string name = "filter" + index++;
                query.Append($@"
                    AND {key} = @{name}
                ");
                parameters.Add(name, filter[key]);
            });

            string sql = query.ToString();
            // The method is synchronous, so it starts the async helper on a thread-pool thread and
            // blocks until it finishes. GetAwaiter().GetResult() rethrows a failure as its own
            // exception, not wrapped in an AggregateException.
            return Task.Run(() => GetAllByDataAsync<Product, object>(sql, parameters, db)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Accepts only non-blank strings made of letters, digits, '_', '.', '[' and ']'.
        /// "tArtikel.cArtNr" and "[dbo].[x]" pass. "cName = 'x'" fails on its spaces, '=' and
        /// quotes, as does an empty string.
        /// </summary>
        private static bool IsColumnReference(string key)
        {
            return !string.IsNullOrWhiteSpace(key)
                && key.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '[' || c == ']');
        }
        #endregion
        #region Customer
        public async static Task<Transact<List<string>>> GetAllCustomerNumbers(SQLConnectionModel db)
        {
            // Uses the non-generic GetAllAsync overload, whose result is a list of strings holding
            // every customer number.
            return await GetAllAsync("SELECT cKundenNr FROM " + db.Database + ".dbo.tkunde", db);
        }
        #endregion
        #region Product Group
        public async static Task<Transact<List<ProductGroup>>> GetAllProductGroups(SQLConnectionModel db)
        {
            // Returns every product group row, with no filter or ordering.
            return await GetAllAsync<ProductGroup>(
                $@"
                SELECT
                    kWarengruppe AS 'Key',
                    cName AS 'Name'
                FROM
                    {db.Database}.dbo.tWarengruppe",
                db);
        }
        #endregion
        #region Producer / Manufacturer
        public async static Task<Transact<List<Manufacturer>>> GetAllManufacturers(SQLConnectionModel db)
        {
            // Returns every manufacturer row, with no filter or ordering.
            return await GetAllAsync<Manufacturer>(
                $@"
                SELECT
                    kHersteller AS 'Key',
                    cName AS 'Name'
                FROM
                    {db.Database}.dbo.tHersteller",
                db);
        }
        #endregion
        #region Vendor
        public async static Task<Transact<List<JTLVendor>>> GetAllVendors(SQLConnectionModel db)
        {
            // Only vendors whose cAktiv equals 'Y' are returned, sorted by company name.
            return await GetAllAsync<JTLVendor>(
                $@"
                SELECT
                    kLieferant AS 'Key',
                    cFirma AS 'Name'
                FROM
                    {db.Database}.dbo.tlieferant
				WHERE
					cAktiv = 'Y'
				ORDER BY
					cFirma",
                db);
        }
        #endregion
        #region Products
        #region Attributes
        public async static Task<Transact<List<JTLAttribute>>> GetAllProductAttributes(SQLConnectionModel db)
        {
            // Keeps only attributes whose nIstFreifeld is 0. The language join can give one row
            // per name, so DISTINCT removes only exact key-and-name duplicates; an attribute with
            // two different names appears twice.
            return await GetAllAsync<JTLAttribute>(
                $@"
				SELECT DISTINCT
					tAttribut.kAttribut AS 'Key'
					,tAttributSprache.cName AS 'Name'
				FROM 
					{db.Database}.dbo.tArtikelAttribut
					LEFT JOIN {db.Database}.dbo.tAttribut ON tArtikelAttribut.kAttribut = tAttribut.kAttribut
					LEFT JOIN {db.Database}.dbo.tAttributSprache ON tArtikelAttribut.kAttribut = tAttributSprache.kAttribut
				WHERE tAttribut.nIstFreifeld = 0
				ORDER BY tAttributSprache.cName", db);
        }

        public async static Task<Transact<List<AttributeValue>>> GetAllProductAttributeValuesByAttributeKey(SQLConnectionModel db, int key)
        {
            StringBuilder query = new StringBuilder();
            // The CASE picks the column for FormatedValue from Type: 0 uses nWertInt, 1 uses
            // fWertDecimal, 2 uses cWertVarchar, and any other value uses dWertDateTime converted
            // with style 104.
            query.Append($@"
				SELECT DISTINCT
					tArtikelAttributSprache.nWertInt AS 'IntValue'
					,tArtikelAttributSprache.fWertDecimal AS 'DecimalValue'
					,tArtikelAttributSprache.dWertDateTime AS 'DateTimeValue'
					,tArtikelAttributSprache.cWertVarchar AS 'VarcharValue'
					,tFeldTyp.nDatenTyp AS 'Type'
					,CASE
						WHEN tFeldTyp.nDatenTyp = 0 THEN CONVERT(VARCHAR,tArtikelAttributSprache.nWertInt)
						WHEN tFeldTyp.nDatenTyp = 1 THEN CONVERT(VARCHAR,tArtikelAttributSprache.fWertDecimal)
						WHEN tFeldTyp.nDatenTyp = 2 THEN CONVERT(NVARCHAR(MAX),tArtikelAttributSprache.cWertVarchar)
						ELSE CONVERT(VARCHAR,tArtikelAttributSprache.dWertDateTime,104)
					END AS 'FormatedValue'
				FROM
					{db.Database}.dbo.tArtikelAttributSprache
					LEFT JOIN {db.Database}.dbo.tArtikelAttribut ON tArtikelAttributSprache.kArtikelAttribut = tArtikelAttribut.kArtikelAttribut
					LEFT JOIN {db.Database}.dbo.tAttribut ON tArtikelAttribut.kAttribut = tAttribut.kAttribut
					LEFT JOIN {db.Database}.dbo.tFeldTyp ON tAttribut.kFeldTyp = tFeldTyp.kFeldTyp
				WHERE 
					tArtikelAttribut.kAttribut = @key
				ORDER BY tArtikelAttributSprache.cWertVarchar, tArtikelAttributSprache.nWertInt");

            // The anonymous object supplies @key. An unknown key returns an empty list.
            return await GetAllByDataAsync<AttributeValue, object>(query.ToString(), new
            {
                key
            }, db);
        }

        public async static Task<Transact<List<JTLCharacteristic>>> GetAllProductCharacteristics(SQLConnectionModel db)
        {
            // There is no DISTINCT, so a characteristic with several language rows appears once
            // per row, ordered by key.
            return await GetAllAsync<JTLCharacteristic>(
                $@"
				SELECT 
					tMerkmal.kMerkmal AS 'Key'
					,tMerkmalSprache.cName AS 'Name'
				FROM 
					{db.Database}.dbo.tMerkmal
					LEFT JOIN {db.Database}.dbo.tMerkmalSprache ON tMerkmal.kMerkmal = tMerkmalSprache.kMerkmal
				ORDER BY 
					tMerkmal.kMerkmal", db);
        }

        public async static Task<Transact<List<CharacteristicValue>>> GetAllProductCharacteristicValuesByCharacteristicKey(SQLConnectionModel db, int key)
        {
            // The query starts from tMerkmal with LEFT JOINs. A characteristic that exists but has
            // no values therefore returns one row with null Key and Value, while an unknown key
            // returns no rows.
            return await GetAllByDataAsync<CharacteristicValue, object>(
                $@"
				SELECT 
					tMerkmalWert.kMerkmalWert AS 'Key'
					,tMerkmalWertSprache.cWert AS 'Value'
				FROM 
					{db.Database}.dbo.tMerkmal
					LEFT JOIN {db.Database}.dbo.tMerkmalWert ON tMerkmal.kMerkmal = tMerkmalWert.kMerkmal
					LEFT JOIN {db.Database}.dbo.tMerkmalWertSprache ON tMerkmalwert.kMerkmalWert = tMerkmalWertSprache.kMerkmalWert
				WHERE
					tMerkmal.kMerkmal = @key
				ORDER BY 
					tMerkmalWertSprache.cWert",
                new
                {
                    key
                },
                db);
        }
        #endregion
        #endregion
        #region Orders
        public async static Task<Transact<List<JTLShop>>> GetAllShops(SQLConnectionModel db)
        {
            // Lists every shop, whether or not any order refers to it.
            return await GetAllAsync<JTLShop>(
                $@"
				SELECT 
					kShop AS 'Key'
					,cName AS 'Name'
				FROM 
					{db.Database}.dbo.tShop
				", db);
        }

        public async static Task<Transact<List<JTLShop>>> GetAllActiveShops(SQLConnectionModel db)
        {
            // Lists only shops referenced by at least one order. The IS NOT NULL test drops orders
            // whose kShop has no matching shop row or whose shop has no name.
            return await GetAllAsync<JTLShop>(
                $@"
				SELECT DISTINCT
					tBestellung.kShop AS 'Key'
					,tShop.cName AS 'Name'
				FROM 
					{db.Database}.dbo.tBestellung
					LEFT JOIN {db.Database}.dbo.tShop ON tBestellung.kShop = tShop.kShop
				WHERE tShop.cName IS NOT NULL
				", db);
        }

        public async static Task<Transact<List<JTLCompany>>> GetAllActiveCompanies(SQLConnectionModel db)
        {
            // Lists companies referenced by orders. Nothing filters out unmatched rows, so a
            // company key without a tfirma row comes back with a null Name.
            return await GetAllAsync<JTLCompany>(
                $@"
				SELECT DISTINCT
					tBestellung.kFirma AS 'Key'
					,tfirma.cName AS 'Name'
				FROM 
					{db.Database}.dbo.tBestellung
					LEFT JOIN {db.Database}.dbo.tfirma ON tBestellung.kFirma = tfirma.kFirma
				", db);
        }

        public async static Task<Transact<List<JTLPlatform>>> GetAllActivePlatforms(SQLConnectionModel db)
        {
            // Joins the order column nPlatform to tPlattform.nPlattform. As with companies, an
            // unmatched key keeps a null Name.
            return await GetAllAsync<JTLPlatform>(
                $@"
				SELECT DISTINCT
					tBestellung.nPlatform AS 'Key'
					,tPlattform.cName AS 'Name'
				FROM 
					{db.Database}.dbo.tBestellung
					LEFT JOIN {db.Database}.dbo.tPlattform ON tBestellung.nPlatform = tPlattform.nPlattform
				", db);
        }
        #endregion
        #region Product Variations
        public async static Task<Transact<List<string>>> GetAllVariationNames(SQLConnectionModel db)
        {
            // Returns the distinct variation names across all rows of tEigenschaftSprache, in no
            // set order.
            return await GetAllAsync(
                $@"
				SELECT DISTINCT
					cName
				FROM
					{db.Database}.dbo.tEigenschaftSprache",
                db);
        }
        #endregion
    }
}
