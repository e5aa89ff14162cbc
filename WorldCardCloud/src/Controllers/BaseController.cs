/*
 * Serves as the shared MVC base controller: each request first sets the thread culture from a
 * cookie or the browser's language list, then the actions emit JavaScript that exposes server
 * enums, localized strings and environment URLs, and build jqGrid rows or dynatree nodes for
 * accounts, groups and contact categories. Category layers are computed from nested-set fields
 * (db_tree_left, db_tree_right, db_tree_depth) and filtered by the caller's permissions or
 * favorites. One database context, created in the constructor, is shared by the four repository
 * fields, while contact, image and event actions open their own short-lived contexts. Most actions
 * start with GetCurrentLoginAccountGuid, which throws an HTTP 401 when the request has no
 * CustomPrincipal.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Transactions;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.Routing;
using WCUtilSDK.Extensions;
using WorldCardCloud;
using WorldCardCloud.ViewModels;
using WorldCardCloud.Helpers;
using WCDatabase.Common;
using WCDatabase.DataModels;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCException;
using Newtonsoft.Json;

namespace WorldCardCloud.Controllers
{
	/// <summary>
	/// Derived controllers inherit these actions and helpers; the repository fields are private, so
	/// subclasses reach account, category, permission and favorite data only through the protected
	/// helpers below.
	/// </summary>
	public class BaseController : Controller
	{
		private static readonly ILog log = LogManager.GetLogger( MethodInfo.GetCurrentMethod().DeclaringType );
		/// <summary>
		/// A placeholder object that GetContactImage returns through Json when the contact id is
		/// not a valid Guid.
		/// </summary>
		protected static readonly Object nullObj = new Object() ;

		/// <summary>
		/// Result envelope sent back through Json; errCode carries the RetCode outcome, and in this
		/// controller only UpdateAccountInfo fills it, setting errCode alone.
		/// </summary>
		public class clsReturnParas
		{
			public RetCode				errCode;
			public string				strGrpGuid;
			public string				strCateGuid;
			public string				strANGGuid;
			public string				strCateName ;
			public string				strDstCateGuid;
			public string				strCsfdGuid;

			public string				strData ;
		}

		/// <summary>
		/// Cookie name that CultureInfoInit reads on every request and SetCulture writes, so the
		/// two must stay in step.
		/// </summary>
		protected const string				CK_CultureName = "cultureName" ;
		protected const string				STR_SUCCESS = "SUCCESS" ;
		protected const string				STR_FAILURE = "FAILURE" ;
		/// <summary>
		/// Cache lifetime in seconds (five minutes) for the OutputCache attributes on the enum,
		/// string and environment script actions.
		/// </summary>
		private const int					kOutputCacheDuration = 300 ;
		
		/// <summary>
		/// All four repositories below are built over this single context, so their queries and
		/// changes share one unit of work for the controller's lifetime.
		/// </summary>
		private WCCDbContext				_dbContext ;				//訪問資料庫的Context
		private AccountRepository			_repoAcct ;					//訪問人事資料庫的Repository
		private CategoryRepository			_repoCate ;					//訪問類別資料庫的Repository
		private PermissionRepository		_repoPerm ;					//訪問類別權限資料庫的Repository
		private FavoriteCategoryV11Repository		_repoFav ;					//訪問我的最愛資料庫的Repository
		
		/// <summary>
		/// Culture is set only after base.Initialize, because Request depends on the controller
		/// context that the base call sets up.
		/// </summary>
		protected override void Initialize(RequestContext requestContext)
		{
			base.Initialize( requestContext ) ;
			
			CultureInfoInit() ;
		}
			
		/// <summary>
		/// Hides the base User with the app's principal type; the as-cast gives null when the
		/// current principal is not a CustomPrincipal, which GetCurrentLoginAccountGuid turns into
		/// a 401.
		/// </summary>
		protected virtual Custom.CustomPrincipal	User
		{
			get { return (HttpContext.User) as Custom.CustomPrincipal ; }
		}
		 
		public BaseController()
		{
			// The context is created first because every repository below takes it in its
			// constructor.
			_dbContext	= new WCCDbContext() ;
			_repoAcct	= new AccountRepository( _dbContext ) ;
			_repoCate	= new CategoryRepository( _dbContext ) ;
			_repoPerm	= new PermissionRepository( _dbContext ) ;
			_repoFav	= new FavoriteCategoryV11Repository( _dbContext ) ;
		}
		
		/// <summary>
		/// Repositories are disposed before the context they were built on, and each field is
		/// nulled so a second pass skips it.
		/// </summary>
		~BaseController()
		{
			if( _repoAcct != null )
			{
				_repoAcct.Dispose() ;
				_repoAcct = null ;
			}

			if( _repoCate != null )
			{
				_repoCate.Dispose() ;
				_repoCate = null ;
			}
			
			if( _repoPerm != null )
			{
				_repoPerm.Dispose() ;
				_repoPerm = null ;
			}

			if( _repoFav != null )
			{
				_repoFav.Dispose() ;
				_repoFav = null ;
			}
			
			if ( _dbContext != null )
			{
				_dbContext.Dispose() ;
				_dbContext = null ;
			}
		}
		
		/// <summary>
		/// Chooses the culture in priority order: the culture cookie, then the first entry of the
		/// browser's Accept-Language list, then whatever GetImplementedCulture maps the value to.
		/// For example, with no cookie and UserLanguages ["ja-JP", "en"], "ja-JP" is passed to the
		/// helper; with neither source, null is passed and the helper's result alone decides.
		/// </summary>
		private void CultureInfoInit()
        {
            string cultureName = null;
            HttpCookie cultureInfoCookie = Request.Cookies[CK_CultureName];

            if ( cultureInfoCookie != null )
			{
                cultureName = cultureInfoCookie.Value;
			}
            else if ( Request.UserLanguages != null )
            {
				cultureName = Request.UserLanguages[0];
			}

            cultureName = WorldCardCloud.Helpers.CultureHelper.GetImplementedCulture( cultureName );
			// UI culture is copied from the culture so resource lookups and number or date
			// formatting follow the same language.
			Thread.CurrentThread.CurrentCulture = new CultureInfo( cultureName );
			Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
        }

		/// <summary>
		/// Normalizes the requested culture before storing it, so the cookie only ever holds a
		/// value GetImplementedCulture accepts. An existing request cookie has its value replaced
		/// and is sent back; only a newly created cookie gets the three-month expiry. HttpOnly is
		/// false, so client script can read the cookie.
		/// </summary>
		[HttpGet]
        public ActionResult SetCulture(string culture)
        {
			// Save culture in a cookie
			culture = WorldCardCloud.Helpers.CultureHelper.GetImplementedCulture( culture );
			HttpCookie cultureInfoCookie = Request.Cookies[CK_CultureName];
            
			if (cultureInfoCookie != null)
            {
                cultureInfoCookie.Value = culture;
            }
            else
            {
                cultureInfoCookie = new HttpCookie(CK_CultureName);

				cultureInfoCookie.HttpOnly = false;
                cultureInfoCookie.Value = culture;
                cultureInfoCookie.Expires = DateTime.Now.AddMonths(3);
            }

            Response.Cookies.Add(cultureInfoCookie);

            // Ajax callers get JSON with this controller's Index URL so the client can navigate
            // itself; other callers are redirected to Main/Index.
            if (Request.IsAjaxRequest() )
                return Json( new { action = Url.Action("Index") }, JsonRequestBehavior.AllowGet );
            else
                return RedirectToAction( "Index", "Main" );
        }

		/// <summary>
		/// Emits two script statements for the RetCode enum, a namespace call and an assignment.
		/// For name "Codes" the output is namespace("WorldCardCloud.Codes"); followed by
		/// WorldCardCloud.Codes = {json};. VaryByParam "*" keeps a separate five-minute cached copy
		/// for each name value.
		/// </summary>
		[HttpGet]
		[OutputCache( Duration = kOutputCacheDuration, VaryByParam = "*" )]
		public JavaScriptResult GetRetCodeEnum(string name)
		{
			string myEnums = EnumHelper.EnumToJson( typeof(RetCode) ) ;
			StringBuilder sb = new StringBuilder() ;
			
			sb.AppendLine( String.Format( "namespace(\"WorldCardCloud.{0}\");", name ) ) ;
			sb.AppendLine( String.Format( "WorldCardCloud.{0} = {1};", name, myEnums ) ) ;
			
			return JavaScript( sb.ToString() ) ;
		}

		/// <summary>
		/// Same script shape as GetRetCodeEnum but for WCCPermissionType, and it carries no
		/// OutputCache attribute, so the script is rebuilt on every call.
		/// </summary>
		[HttpGet]
		public JavaScriptResult GetPermissionTypeEnum(string name)
		{
			string myEnums = EnumHelper.EnumToJson( typeof(WCCPermissionType) ) ;
			StringBuilder sb = new StringBuilder() ;
			
			sb.AppendLine( String.Format( "namespace(\"WorldCardCloud.{0}\");", name ) ) ;
			sb.AppendLine( String.Format( "WorldCardCloud.{0} = {1};", name, myEnums ) ) ;
			
			return JavaScript( sb.ToString() ) ;
		}

		[HttpGet]
		[OutputCache( Duration = kOutputCacheDuration, VaryByParam = "*" )]
		public JavaScriptResult GetCardImageTypeEnum(string name)
		{
			string myEnums = EnumHelper.EnumToJson( typeof(WCCContactImageType) ) ;
			StringBuilder sb = new StringBuilder() ;
			
			sb.AppendLine( String.Format( "namespace(\"WorldCardCloud.{0}\");", name ) ) ;
			sb.AppendLine( String.Format( "WorldCardCloud.{0} = {1};", name, myEnums ) ) ;
			
			return JavaScript( sb.ToString() ) ;
		}

		/// <summary>
		/// Unlike the RetCode and permission scripts, the name is used exactly as given with no
		/// "WorldCardCloud." prefix, so the caller must pass the full client-side path.
		/// </summary>
		[HttpGet]
		[OutputCache( Duration = kOutputCacheDuration, VaryByParam = "*" )]
		public JavaScriptResult GetDTNodeTypeEnum(string name)
		{
			string myEnums = EnumHelper.EnumToJson( typeof(ViewModels.DynaTreeNodeType) ) ;
			StringBuilder sb = new StringBuilder() ;
			
			sb.AppendLine( String.Format( "namespace(\"{0}\");", name ) ) ;
			sb.AppendLine( String.Format( "{0} = {1};", name, myEnums ) ) ;
			
			return JavaScript( sb.ToString() ) ;
		}

		[HttpGet]
		[OutputCache( Duration = kOutputCacheDuration, VaryByParam = "*" )]
		public JavaScriptResult GetImportADRetCodeEnum(string name)
		{
			// Same unprefixed naming as GetDTNodeTypeEnum, applied to the import result codes
			// nested in ADServerRepository.
			string myEnums = EnumHelper.EnumToJson( typeof(ADServerRepository.ImportRetCode) ) ;
			StringBuilder sb = new StringBuilder() ;
			
			sb.AppendLine( String.Format( "namespace(\"{0}\");", name ) ) ;
			sb.AppendLine( String.Format( "{0} = {1};", name, myEnums ) ) ;
			
			return JavaScript( sb.ToString() ) ;
		}

		/// <summary>
		/// Builds one namespace-plus-assignment pair per enum type. names, when given, is read in
		/// parallel by index, so it needs at least as many entries as enumTypes or names[idx]
		/// throws. Without names, Type.ToString supplies the full type name, so a type My.Ns.Color
		/// becomes WorldCardCloud.My.Ns.Color.
		/// </summary>
		[HttpGet]
		public JavaScriptResult GetJSEnums(Type[] enumTypes, string[] names = null)
		{
			StringBuilder sb = new StringBuilder() ;
			int idx = 0 ;
			
			foreach( Type t in enumTypes )
			{
				string myEnums = EnumHelper.EnumToJson( t ) ;
				string accessName = (names != null) ? names[idx] : t.ToString() ;
				
				sb.AppendLine( String.Format( "namespace(\"WorldCardCloud.{0}\");", accessName ) ) ;
				sb.AppendLine( String.Format( "WorldCardCloud.{0} = {1};", accessName, myEnums ) ) ;
				
				idx++ ;
			}
			
			return JavaScript( sb.ToString() ) ;
		}

		/// <summary>
		/// The strings come from JSGlobal.MakeStrings, and the cache varies by the Cookie header,
		/// so visitors with different culture cookies each get their own cached copy. Append is
		/// used instead of AppendLine, so both statements end up on one line.
		/// </summary>
		[HttpGet]
		[OutputCache( Duration = kOutputCacheDuration, Location = OutputCacheLocation.Server, VaryByHeader = "Cookie" )]
		public JavaScriptResult GetJSStrings()
		{
			StringBuilder sb = new StringBuilder() ;
			string resJson = JSGlobal.MakeStrings() ;
			
			sb.Append( "namespace(\"WorldCardCloud.Global\");" ) ;
			sb.Append( String.Format( "WorldCardCloud.Global = {0};", resJson ) ) ;
            			
			return JavaScript( sb.ToString() ) ;
		}

		/// <summary>
		/// Publishes app-relative URLs and a cookie key name as WorldCardCloud.Env; the cache has
		/// no VaryBy setting, so one generated copy serves every request for five minutes.
		/// </summary>
		[HttpGet]
		[OutputCache( Duration = kOutputCacheDuration )]
		public JavaScriptResult SetupGlobalEnvironment()
		{
			StringBuilder sb = new StringBuilder() ;

			string loginUrl = Url.Action( "Login", "Authorize" ) ;
			string reqAuthUrl = Url.Action( "RequireAuthorize", "Authorize" ) ;

			sb.Append( "namespace(\"WorldCardCloud.Env\");" ) ;
			
			var envDict = new Dictionary<string, string>{
				{ "baseUrl", VirtualPathUtility.ToAbsolute( "~/" ) },
				{ "loginUrl", loginUrl },
				{ "requireAuth", reqAuthUrl },
				{ "cKeyToc", "__toc" },
				{ "contactViewUrl", Url.Action( "Index", "ContactView" ) },
				{ "contactSummaryUrl", Url.Action( "GetContactSummary", "Base" ) },
				{"cntEditSelFavoCateUrl", Url.Action( "SelectedContactCategory", "ContactEdit" ) },
				{"cntEditRowVerHandleUrl", Url.Action("HandleContactEditConflict", "ContactEdit") },
				{"cateRowVerHandleUrl", Url.Action("CategoryOperationConflict", "PublicCard")}
			} ;

			// JsonConvert escapes the URL strings, so the dictionary can be placed directly into
			// the script as an object literal.
			var envJson = JsonConvert.SerializeObject( envDict ) ;
			sb.AppendFormat( "WorldCardCloud.Env = {0};", envJson ) ;
			
			return JavaScript( sb.ToString() ) ;
		}

		// -------------------------------------------------------------
		// 取得登入者的GUID 
		// -------------------------------------------------------------		
		protected Guid GetCurrentLoginAccountGuid()
		{
			// Every action that needs the caller's identity goes through this check, so an
			// anonymous or foreign principal always ends in an HTTP 401 rather than a null
			// reference.
			if ( User == null )
				throw new HttpException( (int)HttpStatusCode.Unauthorized, WCResources.Resource.IDS_Error_401_UnAuthorized_Request ) ;

			return User.AccountGuid ;
		}

		// -------------------------------------------------------------
        // 取得聯絡人圖片
        // -------------------------------------------------------------	
		[OutputCache( NoStore = true, Duration = 0, VaryByParam = "None" )]
		[WCHandleError]
		public ActionResult GetContactImage( string guid, int type )
		{
			// The return value is discarded; the call is there so an unauthenticated request
			// throws its 401 before any database work.
			var requesterAcctGuid = GetCurrentLoginAccountGuid() ;

            using ( WCCDbContext db = new WCCDbContext() )
			{
				using ( ContactRepository repoCt = new ContactRepository( db ) )
				{
					Guid ctGuid ;

					if ( ! Guid.TryParse( guid, out ctGuid ) )
					{
						// An unparseable id returns the placeholder JSON instead of an image or an
						// error.
						return Json( nullObj, JsonRequestBehavior.AllowGet ) ;
					}

					// IsContactDeleted returning ERR_CONTACT_EXIST is handled here as a missing
					// contact, the same way CheckContactExist and GetContactDetail handle it.
					if ( RetCode.ERR_CONTACT_EXIST == repoCt.IsContactDeleted( ctGuid ) )
						throw new Exception( WCResources.Resource.IDS_Error_CardNotFound_Msg ) ;

					var item = repoCt.GetByGuid( ctGuid ) ;
					// The int is cast to the enum without a range check, so an undefined value
					// simply matches no image and ends in "image not found"; SingleOrDefault
					// throws if the contact has two images of the same type.
					var reqType = (WCCContactImageType)type ;
					var imgInfo = item.ImageInfo.SingleOrDefault( q => q.ImageType == reqType ) ;

					if (imgInfo == null)
						throw new Exception( "image not found" ) ;

					var img = repoCt.LoadImage( imgInfo.Guid, WCCContactImageSubType.Original ) ;

					// The original image is always re-encoded as JPEG, whatever format it was
					// stored in.
					return File( img.ToStream( ImageFormat.Jpeg ), "image/jpeg" ) ;
				}
			}
		}

		// ---------------------------------------------------------
		// jqGrid 相關 ： 功能用的Script與jqGrid表格 
		// ---------------------------------------------------------
		public string JqGridScripts()
		{
			StringBuilder sb = new StringBuilder();
			string strFilename = "~/Scripts/jqGrid/";
			
			// The jqGrid locale file follows the thread culture that CultureInfoInit set; any
			// culture outside the four listed falls back to the zh-TW locale.
			CultureInfo ci = Thread.CurrentThread.CurrentCulture;

			switch ( ci.Name )
			{
				case "zh-TW":
					strFilename += "grid.locale-tw.js";
					break;
				case "en-US":
					strFilename += "grid.locale-en.js";
					break;
				case "zh-CN":
					strFilename += "grid.locale-cn.js";
					break;
				case "ja-JP":
					strFilename += "grid.locale-ja.js";
					break;
				default:
					strFilename += "grid.locale-tw.js";
					break;
			}

			// Returns raw script tags rather than a result object, with the locale file placed
			// before the main jqGrid script.
			sb.Append("<script src='" + Url.Content((strFilename)) + "'></script>");
			sb.Append("<script src='" + Url.Content(("~/Scripts/jqGrid/jquery.jqGrid.min.js")) + "'></script>");

			return sb.ToString();
		}

		protected static WCContactSummaryOrder ParseOrderInfo( string fieldName, string sort_dir )
		{
			// Enum.Parse is case-sensitive and throws on null or on a name that is not a
			// WCContactSummaryFieldType member, so sidx must match a member name exactly.
			var fieldType = (WCContactSummaryFieldType)Enum.Parse( typeof(WCContactSummaryFieldType), fieldName ) ;
			
			WCContactSummaryOrder orderInfo = new WCContactSummaryOrder()
			{
				OrderBy = fieldType,
				Desc = (sort_dir == "desc")
            } ;
			
			return orderInfo ;
			
		}

		protected static DateTime ParseDateString( string date, DateTime defaltDate )
		{
			// Null or empty input returns the supplied default, so an optional date parameter
			// never throws.
			if ( string.IsNullOrEmpty( date ) )
				return defaltDate ;

			// DateTime.Parse uses the thread culture set by CultureInfoInit, so the same day-month
			// string can read differently for users with different cultures, and text it cannot
			// parse throws FormatException.
			var myDate = DateTime.Parse( date ) ;
			return myDate ;
		}

		// --------------------------------------------------------
		// 帳號排程更新：更新所屬總公司、分公司 
		// --------------------------------------------------------
		[HttpPost]
		public ActionResult UpdateAccountInfoDialog()
		{
			// Loads the caller's own account to prefill the email in the dialog; GetAccountByGuid
			// returning null would fail at the Email read.
			Guid guid = GetCurrentLoginAccountGuid() ;
			var myAccount = _repoAcct.GetAccountByGuid( guid ) ;
			var viewModel = new UpdateAccountInfoViewModel()
			{
				AccountGuid = guid,
				AccountEMail = myAccount.Email
			} ;
			
			return PartialView( viewModel ) ;
		}
		
		[HttpPost]
		public ActionResult UpdateAccountInfo( UpdateAccountInfoViewModel inputViewModel )
		{
			// Starts at SUCCESS, and each failed check overwrites errCode and returns at once, so
			// the client sees only the first failure.
			var retParas = new clsReturnParas(){ errCode = RetCode.SUCCESS } ;
			var viewModel = inputViewModel ;

			// 只能自己修改自己的帳號 
			if ( ! viewModel.AccountGuid.Equals( GetCurrentLoginAccountGuid() ) )
			{
				// An account id that does not match the logged-in user is refused before any
				// repository call, so users can update only their own record.
				retParas.errCode = RetCode.ERROR ;
				return Json( retParas ) ;
			}

			// 修改密碼 
			if ( viewModel.IsResetPassword )
			{
				var myAccount = _repoAcct.GetAccountByGuid( viewModel.AccountGuid ) ;

				// All three password fields are required together; this check runs before the
				// current password is verified.
				if ( String.IsNullOrEmpty( viewModel.AccountPWCurrent ) || 
					String.IsNullOrEmpty( viewModel.AccountPW ) || 
					String.IsNullOrEmpty( viewModel.AccountPWConfirm ) )
				{
					retParas.errCode = RetCode.HANDLED_ACCT_UPDATE_WITH_PW_IS_EMPTY ;
					return Json( retParas ) ;
				}

				// The current password is verified only after the empty-field check, so an empty
				// current password reports the empty-field code instead of the incorrect-password
				// code.
				if ( ! myAccount.IsPasswordEqualTo( viewModel.AccountPWCurrent ) )
				{
					retParas.errCode = RetCode.HANDLED_ACCT_UPDATE_WITH_PW_IS_INCORRECT ;
					return Json( retParas ) ; 
				}

				if ( ! viewModel.AccountPW.Equals( viewModel.AccountPWConfirm ) )
				{
					retParas.errCode = RetCode.HANDLED_ACCT_UPDATE_CONFIRM_IS_INCORRECT ;
					return Json( retParas ) ;
				}
			}

			// The email is always sent; the password goes into paras only when a reset was
			// requested and has passed the three checks above.
			var paras = new clsUpdateAccountInfo()
			{
				strEmail = viewModel.AccountEMail
			} ;

			if ( viewModel.IsResetPassword )
				paras.strPassword = viewModel.AccountPW ;

			bool bLogAll = true ;

			// The repository's RetCode becomes the response code unchanged, with logging of all
			// changes requested through bLogAll.
			retParas.errCode = _repoAcct.UpdateAccountInfo( viewModel.AccountGuid, paras, bLogAll ) ;
			
			return Json( retParas ) ;
		}	

		[HttpPost]
		public ActionResult ANG_JQG__GetAcctsJSON( string strGrpGuid, int page, int rows, string sidx, string sord, bool bCheckAcctStatus = false )
		{
			List<Account> lstAcct = null ;
			Guid guidGrp ;
			
			// An unparseable or missing group id falls back to listing every account, not an empty
			// grid.
			if ( ! Guid.TryParse( strGrpGuid, out guidGrp ) )
				lstAcct = _repoAcct.GetAllAccounts().ToList() ;
			else
				lstAcct = _repoAcct.GetAllAccountsByGroup( guidGrp ).ToList() ;

			// Sorting runs on the full account list before it is turned into rows;
			// bCheckAcctStatus decides whether rows are marked abnormal.
			var lstSortedAcct = ANG_JQG_SortAccountList( lstAcct, sidx, sord ) ;
			var lstRowAccts = ANG_JQG_AccountListToViewModel( lstSortedAcct.ToList(), bCheckAcctStatus ) ;
			
			return Json( ANG_JQG_PackRowsToGridInfo( lstRowAccts ) ) ;
		}

		[HttpPost]
		public ActionResult ANG_JQG__GetAcctsNGrpsJSON( int page, int rows, string sidx, string sord )
		{
			// Groups and accounts are sorted separately with the same sidx and sord, then groups
			// are listed first and accounts after them.
			var lstGrpSorted = ANG_JQG_SortGroupList( _repoAcct.GetAllGroups().ToList(), sidx, sord ) ;
			var lstAcctSorted = ANG_JQG_SortAccountList( _repoAcct.GetAllAccounts().ToList(), sidx, sord ) ;
			
			var lstRows = ANG_JQG_GroupListToViewModel( lstGrpSorted.ToList() ) ;
			lstRows.InsertRange( lstRows.Count(), ANG_JQG_AccountListToViewModel( lstAcctSorted.ToList() ) ) ;
			
			return Json( ANG_JQG_PackRowsToGridInfo( lstRows ) ) ;
		}

		[HttpPost]
		public ActionResult ANG_JQG__GetAcctsNGrpsOfCateJSON( string strCateGuid, int page, int rows, string sidx, string sord )
		{
			// Both lists use the same category id; if it does not parse, each helper yields an
			// empty list, so the grid comes back with no rows.
			var lstAllGrpRows = ANG_JQG_GetGroupRowsByCategory( strCateGuid, sidx, sord ) ;
			var lstAllAcctRows = ANG_JQG_GetAccountRowsByCategory( strCateGuid, sidx, sord ) ;

			lstAllGrpRows.InsertRange( lstAllGrpRows.Count(), lstAllAcctRows ) ;
			
			return Json( ANG_JQG_PackRowsToGridInfo( lstAllGrpRows ) ) ;
		}

		/// <summary>
		/// sord must not be null, since Equals is called on it. For "JQF_ADSource", accounts with
		/// an AD server are ordered by server alias, and accounts without one keep their input
		/// order. Ascending puts the plain accounts first, e.g. [p1, p2, adA, adB]; descending puts
		/// AD accounts first, e.g. [adB, adA, p1, p2]. Any other sidx sorts by DisplayName.
		/// </summary>
		private IEnumerable<Account> ANG_JQG_SortAccountList( List<Account> lstAcct, string sidx, string sord )
		{
			IEnumerable<Account> lstSortedAcct ;
			bool bOrderDesc = sord.Equals( "desc" ) ;
			
			switch ( sidx )
			{
				case "JQF_AngName" :
					if ( bOrderDesc ) 
						lstSortedAcct = lstAcct.OrderByDescending( obj => obj.DisplayName ) ;
					else
						lstSortedAcct = lstAcct.OrderBy( obj => obj.DisplayName ) ; 
					break ;
					
				case "JQF_ADSource" :
					if ( bOrderDesc ) 
					{
						// Only accounts with a non-null ADServer enter the alias ordering, so
						// Alias is never read through a null server.
						var lstADAcct = lstAcct.Where( obj => obj.ADServer != null ) ;
						var lstSortedADAcct = lstADAcct.OrderByDescending( obj => obj.ADServer.Alias ).ToList() ; 
						
						var lstNormalAcct = lstAcct.Where( obj => obj.ADServer == null ).ToList() ;
						lstSortedADAcct.AddRange(lstNormalAcct) ;
						
						lstSortedAcct = lstSortedADAcct.AsEnumerable() ;
					}
					else
					{
						var lstNormalAcct = lstAcct.Where( obj => obj.ADServer == null ).ToList() ;
						var lstADAcct = lstAcct.Where( obj => obj.ADServer != null ) ;
						var lstSortedADAcct = lstADAcct.OrderBy( obj => obj.ADServer.Alias ).ToList() ; 
						
						lstNormalAcct.AddRange(lstSortedADAcct) ;
						
						lstSortedAcct = lstNormalAcct.AsEnumerable() ;
					}
					break;
				default :
					if ( bOrderDesc )
						lstSortedAcct = lstAcct.OrderByDescending( obj => obj.DisplayName ) ;
					else
						lstSortedAcct = lstAcct.OrderBy( obj => obj.DisplayName ) ;
					break ;					
			}
			
			return lstSortedAcct ;
		}

		/// <summary>
		/// Groups have no AD source, so "JQF_ADSource" leaves them in input order; every other sidx
		/// sorts by GroupName in the direction sord gives.
		/// </summary>
		private IEnumerable<AccountGroup> ANG_JQG_SortGroupList( List<AccountGroup> lstGrp, string sidx, string sord )
		{
			IEnumerable<AccountGroup> lstSortedGrp ;
			bool bOrderDesc = sord.Equals( "desc" ) ;
			
			switch ( sidx )
			{
				case "JQF_AngName" :
					if ( bOrderDesc ) 
						lstSortedGrp = lstGrp.OrderByDescending( obj => obj.GroupName ) ;
					else
						lstSortedGrp = lstGrp.OrderBy( obj => obj.GroupName ) ;
					break ;
					
				case "JQF_ADSource" :
					lstSortedGrp = lstGrp.AsEnumerable();
					break;
					
				default :
					if ( bOrderDesc )
						lstSortedGrp = lstGrp.OrderByDescending( obj => obj.GroupName ) ;
					else
						lstSortedGrp = lstGrp.OrderBy( obj => obj.GroupName ) ;
					break ;
			}
			
			return lstSortedGrp ;
		}		

		private List<JQGridRowViewModel> ANG_JQG_GetAccountRowsByCategory( string strCateGuid, string sidx, string sord )
		{
			// Starts empty, so an unparseable category id still yields a valid, empty row list.
			List<Account> lstAcct = new List<Account>() ;
			Guid guidCate ;
			
			if ( Guid.TryParse( strCateGuid, out guidCate ) )
			{
				lstAcct = _repoPerm.GetAccountsOfCategory( guidCate ).ToList() ;
			}

			var lstSortedAcct = ANG_JQG_SortAccountList( lstAcct, sidx, sord ) ;
			
			return ANG_JQG_AccountListToViewModel( lstSortedAcct.ToList() ) ;
		}		

		private List<JQGridRowViewModel> ANG_JQG_GetGroupRowsByCategory( string strCateGuid, string sidx, string sord )
		{
			List<AccountGroup> lstGrp = new List<AccountGroup>() ;
			Guid guidCate ;
			
			if ( Guid.TryParse( strCateGuid, out guidCate ) )
			{
				lstGrp = _repoPerm.GetGroupsOfCategory( guidCate ).ToList() ;
			}

			var lstSortedGrp = ANG_JQG_SortGroupList( lstGrp, sidx, sord ) ;
			
			return ANG_JQG_GroupListToViewModel( lstSortedGrp.ToList() ) ;
		}		

		/// <summary>
		/// The abnormal subset is fetched once for the whole list; each row then tests its account
		/// against it with List.Contains.
		/// </summary>
		protected List<JQGridRowViewModel> ANG_JQG_AccountListToViewModel( List<Account> lstAcct, bool bCheckAcctStatus = false )
		{
			var lstAcctAbnormal = new List<Account>() ;

			if ( bCheckAcctStatus )
				lstAcctAbnormal = _repoAcct.FilterAbnormalAccount( lstAcct ) ;

			var rowAccts = new List<JQGridRowViewModel>() ;
			
			lstAcct.ForEach( obj => rowAccts.Add( ANG_JQG_AccountToViewModel( obj, lstAcctAbnormal, bCheckAcctStatus ) ) ) ;
			
			return rowAccts ;
		}

		protected List<JQGridRowViewModel> ANG_JQG_GroupListToViewModel( List<AccountGroup> lstGrp )
		{
			var rowGrps = new List<JQGridRowViewModel>() ;
			
			lstGrp.ForEach( obj => rowGrps.Add( ANG_JQG_GroupToViewModel( obj ) ) ) ;
			
			return rowGrps ;
		}

		private JQGridRowViewModel ANG_JQG_AccountToViewModel( Account acct, List<Account> lstAcctAbnormal, bool bCheckAcctStatus = false )
		{
			// JQF_ADSource reads ADServer.Alias only for AD-hosted accounts, so such accounts must
			// have ADServer loaded; JQF_AngType holds the node type's integer value so the client
			// can tell account rows from group rows.
			var cel = new JQCell()
			{
				JQF_AngIcon = "",
				JQF_AngName = acct.DisplayName,
				JQF_ADSource = (acct.HostType == AccountType.AD) ? acct.ADServer.Alias : "",
				JQF_AngType = (int)DynaTreeNodeType.ACCOUNT_NODE,
				JQF_IsAccountAbnormal = bCheckAcctStatus ? lstAcctAbnormal.Contains( acct ) : false,
			} ;
			
			var rowAcct = new JQGridRowViewModel( cel )
			{
				id = acct.Guid.ToString(),
				bFromAD = ( acct.HostType == AccountType.AD )
			} ;
			
			return rowAcct ;
		}

		private JQGridRowViewModel ANG_JQG_GroupToViewModel( AccountGroup grp )
		{
			// Group rows always have an empty AD source and are never marked abnormal.
			var cel = new JQCell()
			{
				JQF_AngIcon = "",
				JQF_AngName = grp.GroupName,
				JQF_ADSource = "",
				JQF_AngType = (int)DynaTreeNodeType.GROUP_NODE,
				JQF_IsAccountAbnormal = false
			} ;
			
			var rowGrp = new JQGridRowViewModel( cel )
			{
				id = grp.Guid.ToString(),
				bFromAD = false
			} ;
			
			return rowGrp ;
		}

		private object ANG_JQG_PackRowsToGridInfo( List<JQGridRowViewModel> lstRow )
		{
			// Wraps the rows in the object shape the grid reads: hasAD is true when at least one
			// row comes from AD, and records holds the row count.
			var gridInfo = new{
				hasAD = lstRow.Any( r => r.bFromAD.Equals( true ) ),
				hasNormal = ! lstRow.Any(),
				records = lstRow.Count(),
				rows = new List<JQGridRowViewModel>()
			} ;

			// The rows are copied into the anonymous object's own list instead of handing over the
			// caller's list.
			lstRow.ForEach( rcd => gridInfo.rows.Add( rcd ) ) ;
			
			return gridInfo ;
		}

		// --------------------------------------------------------
		// 取得群組與帳號 (給以 dynatree 形式呈現的資料) 
		// --------------------------------------------------------
		[HttpPost]
		public ActionResult ANG_DNT__GetAcctsNGrpsJSON()
		{
			var nodes = new List<DynaTreeNodeViewModel>() ;

			// Admins receive the full, eagerly loaded group list followed by every account; other
			// users get only groups marked lazy, so the client asks for members when a group is
			// expanded.
			if ( _repoAcct.IsAdmin( GetCurrentLoginAccountGuid() ) )
			{
				// admin 先傳所有的群組結構

				nodes = ANG_DNT_GetGroupNodes( false ).ToList() ;
				
				bool isIncludeMgr = false ;
				// Passing null as the group id makes ANG_DNT_GetAccountNodes fail to parse it and
				// return every account.
				var lstAcctRows = ANG_DNT_GetAccountNodes( null, isIncludeMgr ) ;
				
				nodes.InsertRange( nodes.Count, lstAcctRows ) ;
			}
			else
			{
				// 其他使用者 

				nodes = ANG_DNT_GetGroupNodes( true ).ToList() ;
			}
			
			return Json( nodes ) ;	
		}

		[HttpPost]
		public ActionResult ANG_DNT__GetGrpsJSON( bool isLazy )
		{
			// isLazy comes from the client, which decides whether it loads group members later on
			// expansion.
			var nodes = ANG_DNT_GetGroupNodes( isLazy ).ToList() ;
			return Json( nodes ) ;	
		}

		[HttpPost]
		public ActionResult ANG_DNT__GetAcctsJSON( string strGrpGuid, bool isIncludeMgr = false, bool bCheckAcctStatus = false )		// 附加所屬群組成員的參數 
		{
			// Managers of the group are added only when isIncludeMgr is true, and the
			// pending-confirmation flag only when bCheckAcctStatus is true.
			var lstNodes = ANG_DNT_GetAccountNodes( strGrpGuid, isIncludeMgr, bCheckAcctStatus ) ;
			return Json( lstNodes ) ;
		}

		[HttpPost]
		public ActionResult ANG_DNT__GetAcctsNGrpsOfCateJSON( string strCateGuid )
		{
			var nodes = new List<DynaTreeNodeViewModel>() ;
			
			// Groups with rights on the category come first, then the accounts with rights; an
			// invalid category id gives an empty node list.
			nodes = ANG_DNT_GetGroupNodesByCategory( strCateGuid ).ToList() ;
			
			var lstAcctRows = ANG_DNT_GetAccountNodesByCategory( strCateGuid ) ;
			nodes.InsertRange( nodes.Count, lstAcctRows ) ;

			return Json( nodes ) ;
		}

		private List<DynaTreeNodeViewModel> ANG_DNT_GetAccountNodes( string strGrpGuid, bool isIncludeMgr, bool bCheckAcctStatus = false )		// 附加所屬群組成員的參數 
		{
			List<Account> lstAccts = null ;

			Guid gidGrp ;
			
			// An unparseable or null group id lists all accounts; isIncludeMgr is used only when a
			// group is given.
			if ( ! Guid.TryParse( strGrpGuid, out gidGrp ) )
				lstAccts = _repoAcct.GetAllAccounts().ToList() ;
			else
				lstAccts = _repoAcct.GetAllAccountsByGroup( gidGrp, isIncludeMgr ).ToList() ;

			return ANG_DNT_AccountListToViewModel( lstAccts, bCheckAcctStatus ) ;
		}

		private IQueryable<DynaTreeNodeViewModel> ANG_DNT_GetGroupNodes( bool isLazy )
		{
			// Returns a query rather than a list; it runs when the caller enumerates it, for
			// example through ToList.
			var qryGrps = _repoAcct.GetAllGroups() ;

			return ANG_DNT_GroupListToViewModel( qryGrps, isLazy ) ;
		}

		private List<DynaTreeNodeViewModel> ANG_DNT_GetAccountNodesByCategory( string strCateGuid )
		{
			List<Account> lstAccts = new List<Account>() ;
			
			Guid gidCate ;
			
			if ( Guid.TryParse( strCateGuid, out gidCate ) )
			{
				lstAccts = _repoPerm.GetAccountsOfCategory( gidCate ).ToList() ;
			}

			return ANG_DNT_AccountListToViewModel( lstAccts ) ;
		}

		private IQueryable<DynaTreeNodeViewModel> ANG_DNT_GetGroupNodesByCategory( string strCateGuid )
		{
			// An empty in-memory query stands in when the id does not parse, so the projection
			// below still produces an empty, typed result.
			IQueryable<AccountGroup> qryGrps = new List<AccountGroup>().AsQueryable() ;
			
			Guid gidCate ;
			
			if ( Guid.TryParse( strCateGuid, out gidCate ) )
			{
				qryGrps = _repoPerm.GetGroupsOfCategory( gidCate ) ;
			}
			
			return ANG_DNT_GroupListToViewModel( qryGrps, false ) ;
		}

		/// <summary>
		/// Accounts are turned into nodes in input order and then re-sorted by display name, so any
		/// order the caller applied is replaced.
		/// </summary>
		private List<DynaTreeNodeViewModel> ANG_DNT_AccountListToViewModel( List<Account> lstAccts, bool bCheckAcctStatus = false )
		{
			// 查可疑帳號 

			var lstAcctAbnormal = new List<Account>() ;
			
			if ( bCheckAcctStatus )
			{
				lstAcctAbnormal = _repoAcct.FilterAbnormalAccount( lstAccts ) ;
			}

			// 轉成回傳的 Model 
			
			var nodes = new List<DynaTreeNodeViewModel>() ;
			
			foreach( var a in lstAccts )
			{
				var node = new DynaTreeNodeViewModel()
				{
					title = a.GetName(),
					key = a.Guid,
					nodeType = DynaTreeNodeType.ACCOUNT_NODE,
					description = a.Description,
					isAcctAbnormal = false 
				} ;
				
				// 標「待確認」
				if ( bCheckAcctStatus )
				{
					// The flag is set only when the status check ran; otherwise every node keeps
					// the false it was given at creation.
					node.isAcctAbnormal = lstAcctAbnormal.Contains( a ) ;
				}

				nodes.Add( node ) ;
			}
			
			// 依姓名排序
			
			return nodes.OrderBy( t => t.title ).ToList() ;
		}

		private IQueryable<DynaTreeNodeViewModel> ANG_DNT_GroupListToViewModel( IQueryable<AccountGroup> qryGrps, bool isLazy = false )
		{
			// 轉成回傳的 Model 

			IQueryable<DynaTreeNodeViewModel> qryNodes ;
			
			// The projection stays part of the query, so node creation happens when the query is
			// enumerated; isLazy is captured from the argument.
			qryNodes = 
				from g in qryGrps
				select new DynaTreeNodeViewModel()
				{
					title = g.GroupName,
					key = g.Guid,
					nodeType = DynaTreeNodeType.GROUP_NODE,
					isLazy = isLazy,
					description = g.Description
				} ;
	
			// 依群組名稱排序
			
			return qryNodes.OrderBy( t => t.title ) ;
		}

		// --------------------------------------------------------
		// 取得公用類別 (給以 dynatree 形式呈現的資料) 
		// --------------------------------------------------------		
		protected ContactCategory GetValidCategory( string strCateGuid )
		{
			// An unparseable id returns null instead of throwing, so callers can treat bad input
			// and a missing category the same way.
			Guid gidCate ;

			if ( ! Guid.TryParse( strCateGuid, out gidCate ) )
				return null ;
			
			return GetValidCategory( gidCate ) ;
		}
		
		protected ContactCategory GetValidCategory( Guid cateGuid )
		{
			// 排除入口點 
			
			bool excludeEntryPoint = true ;
			
			// excludeEntryPoint is passed as true, so the repository is asked to leave out the
			// entry-point category.
			var myCate = _repoCate.GetByGuid( cateGuid, excludeEntryPoint ) ;
			
			return myCate ;
		}		

		[HttpPost]
		public ActionResult CATE_DNT__GetOneLayerWithSpecifiedChild( string strParentCateGuid, string strChildCateGuid )
		{
			// Fixes the permission at READ and does not restrict the result to favorites.
			return CATE_DNT__GetOneLayerOfAccountWithSpecifiedChild( strParentCateGuid, WCCPermissionType.READ, strChildCateGuid ) ;
		}

		[HttpPost]
		public ActionResult CATE_DNT__GetOneLayerOfAccountWithSpecifiedChild( string strParentCateGuid, WCCPermissionType perm, string strChildCateGuid, bool bConsiderFavorite = false )
		{
			IQueryable<ContactCategory> qryDesiredCates ;
			// qryDesiredCates receives the full set of categories the caller may use at any depth,
			// which the checks below need besides the next layer itself.
			IQueryable<ContactCategory> qryNextLayerCate = GetOneLayerCatesOfAccount( strParentCateGuid, perm, out qryDesiredCates, bConsiderFavorite ) ;
			
			ContactCategory	parentCate = _repoCate.GetByGuidString( strParentCateGuid ) ;
			ContactCategory cateChild = _repoCate.GetByGuidString( strChildCateGuid ) ;
			
			// 下一層沒有、或為空目錄、或不是 Desired Path 
			if ( cateChild == null || 
				! qryDesiredCates.ToList().Contains( cateChild ) ||
				( parentCate != null && ! _repoCate.IsDescendant( parentCate, cateChild ) ) )		
			{
				// 丟回下一層資訊

				var nextLayerNodes = CATE_DNT_CategoryListToViewModel( qryNextLayerCate ).ToList() ;
				// A node is marked lazy only when it has children, so the client shows an expander
				// only where there is more to load; each node costs one GetByGuid and one IsLeaf
				// call.
				nextLayerNodes.ForEach( t => t.isLazy = ! _repoCate.IsLeaf( _repoCate.GetByGuid( t.key ) ) ) ;
				return Json( nextLayerNodes ) ;	
			}

			// 丟指定路徑資訊 
			
			var lstSpecifiedPath = GetCatesOnSpecifiedPath( qryNextLayerCate, cateChild, qryDesiredCates ) ;
			var lstNodesOnSpecifiedPath = CATE_DNT_CategoryTreeToViewModel( lstSpecifiedPath ) ;			
			return Json( lstNodesOnSpecifiedPath ) ;	
		}

		[HttpPost]
		public ActionResult CATE_DNT__GetOneLayerCates( string strCateGuid )
		{
			return CATE_DNT__GetOneLayerOfAccount( strCateGuid, WCCPermissionType.READ ) ;
		}

		[HttpPost]
		public ActionResult CATE_DNT__GetOneLayerOfAccount( string strParentCateGuid, WCCPermissionType perm, bool bConsiderFavorite = false )
		{
			IQueryable<ContactCategory> qryDesiredCates ;
			// The desired set is produced as an out argument but not used here; only the next
			// layer is returned.
			IQueryable<ContactCategory> qryNextLayerCate = GetOneLayerCatesOfAccount( strParentCateGuid, perm, out  qryDesiredCates, bConsiderFavorite ) ; 
			
			var lstNextLayerNodes = CATE_DNT_CategoryListToViewModel( qryNextLayerCate ).ToList() ;
			lstNextLayerNodes.ForEach( t => t.isLazy = ! _repoCate.IsLeaf( _repoCate.GetByGuid( t.key ) ) ) ;
			
			return Json( lstNextLayerNodes ) ;	
		}

		[HttpPost]
		public ActionResult CATE_DNT__GetTreeUnderSpecifiedPublicCategory( string strCateGuid )
		{
			List<CategoryNodeViewModel> lstCateNodes = new List<CategoryNodeViewModel>() ;
			
			Guid cateGuid ;
			
			// An unparseable id returns the whole tree the account can see instead of an error;
			// the JSON can be null when the repository call fails.
			if ( Guid.TryParse( strCateGuid, out cateGuid ) )
			{
				lstCateNodes = this.CATE_DNT_GetTreeUnderSpecifiedPubCate( cateGuid ) ;
			}
			else
			{
				lstCateNodes = this.CATE_DNT_GetTreeUnderSpecifiedPubCate() ;
			}
			
			return Json( lstCateNodes ) ;
		}

		protected List<CategoryNodeViewModel> CATE_DNT_GetTreeUnderSpecifiedPubCate( Guid? categoryGuid = null )
		{
			// Throws 401 before any lookup when nobody is logged in.
			Guid accountGuid = GetCurrentLoginAccountGuid() ;

			List<WCContactCategory> lstWCCate = null ;
			var retCode = RetCode.ERROR ;
			List<CategoryNodeViewModel> lstCateNodes = new List<CategoryNodeViewModel>() ;
			
			if ( categoryGuid == null )
			{
				retCode = _repoCate.GetCategoryTreeByAccount( accountGuid, out lstWCCate ) ;				// 取得帳號能看到的所有類別結構 
			}
			else
			{
				retCode = _repoCate.GetCategoryTreeByAccountAndCategory( accountGuid, categoryGuid.Value, out lstWCCate ) ;			// 取得指定類別下，以帳號為base的類別結構
			}
				
			// A failed repository call or a null tree both return null rather than an empty list,
			// so callers must handle null.
			if ( retCode != RetCode.SUCCESS )
			{
				return null ;
			}
			
			if ( lstWCCate == null )
			{
				return null ;
			}
				
			// A separate context serves the per-node flag queries; the closure captures it, so
			// qcAction must only run inside this using block, which the loop below does.
			using( var db = new WCCDbContext() )
			{
				var repoAcct = new AccountRepository( db ) ;
				
				var myAcct = repoAcct.GetAccountByGuid( accountGuid ) ;
			
				var qcAction = new Action<Guid,CategoryNodeViewModel>( ( guid, dest ) => {
					this.QueryCategory( db, accountGuid, guid, dest ) ;
				} ) ;
			
				// If the account record is missing, the empty list is returned even though the
				// tree was found.
				if ( myAcct != null )
				{
					foreach ( var item in lstWCCate )
					{
						lstCateNodes.Add( CATE_DNT_WSCateToCateNodeViewModel( accountGuid, item, myAcct.MyRootCategoryGuid, qcAction ) ) ;
					}
				}
			}
			
			return lstCateNodes ;
		}

		protected List<DynaTreeNodeViewModel> CATE_DNT_CategoryTreeToViewModel( List<ContactCategory> cateTree )
		{
			// TurnToCategoryTree nests the flat list, such as the path and sibling list from
			// GetCatesOnSpecifiedPath, into parent and child categories for the current account.
			List<WCContactCategory> wcCateTree = _repoCate.TurnToCategoryTree( GetCurrentLoginAccountGuid(), cateTree ) ;

			var lstVMNodes = new List<DynaTreeNodeViewModel>() ;
			
			foreach ( var item in wcCateTree )
			{
				lstVMNodes.Add( CATE_DNT_WSCateToViewModel( item ) ) ;
			}
			
			return lstVMNodes ;
		}

		protected List<DynaTreeNodeViewModel> CATE_DNT_CategoryListToViewModel( IQueryable<ContactCategory> qryCates )
		{
			IQueryable<DynaTreeNodeViewModel> qryNodes ;

			// Every node starts lazy here; callers that know leaf status overwrite isLazy after
			// the query runs.
			qryNodes = 
				from t in qryCates
				select new DynaTreeNodeViewModel()
				{
					title = t.CategoryName,
					key = t.Guid,
					isLazy = true
				} ;
				
			List<DynaTreeNodeViewModel> lstNodes = qryNodes.ToList() ;
			
			// List.Sort uses DynaTreeNodeViewModel's default comparison, so that type must be
			// comparable or Sort throws InvalidOperationException.
			lstNodes.Sort() ;
			
			return lstNodes ;
		}

		protected DynaTreeNodeViewModel CATE_DNT_WSCateToViewModel( WCContactCategory wcCate )
		{
			// 生成節點 
			
			if ( wcCate == null )
			{
				// A null category is rejected before any field is read; the recursion below never
				// passes one unless Children holds a null entry.
				throw new NullReferenceException() ;
			}
			
			var cateNode = new DynaTreeNodeViewModel()
			{
				key = wcCate.Guid,
				title = wcCate.Name,
				isLazy = ! _repoCate.IsLeaf( _repoCate.GetByGuid( wcCate.Guid ) )
			} ;
			
			// 轉換子類別節點 
			
			foreach ( var item in wcCate.Children )
			{
				cateNode.children.Add( CATE_DNT_WSCateToViewModel( item ) ) ;
			}
			
			// 回傳
			
			return cateNode ;
		}

		/// <summary>
		/// Builds the node tree recursively, passing the same account, root id and query action to
		/// every level. queryAction, when given, fills the usual and favorite flags per node; the
		/// node whose Guid equals myRootGuid is activated and marked as the user's root.
		/// </summary>
		protected CategoryNodeViewModel CATE_DNT_WSCateToCateNodeViewModel( Guid accountGuid, WCContactCategory category, Guid? myRootGuid, Action<Guid,CategoryNodeViewModel> queryAction )
		{
			// 生成節點 
			if ( category == null )
			{
				throw new NullReferenceException();
			}
			
			var node = new CategoryNodeViewModel();
			node.key = category.Guid.ToString();
			node.title = category.Name;
			node.activate = false;
			node.expand = false;
			node.permission = (long)category.Permission;

			if ( queryAction != null )
				queryAction(category.Guid, node);

			if ( myRootGuid != null )
			{
				if ( category.Guid.Equals( myRootGuid.Value ) )
				{
					node.activate = true;
					node.isMyRoot = true;
				}
			}

			// 轉換子類別節點 
			foreach ( WCContactCategory child in category.Children )
			{
				// The recursion depth follows the category tree, and each child gets the same root
				// id and flag query as its parent.
				node.children.Add( CATE_DNT_WSCateToCateNodeViewModel( accountGuid, child, myRootGuid, queryAction ) );
			}

			// 回傳
			return node;
		}

		/// <summary>
		/// Unlike the overload above, this one looks up the current user itself and opens a new
		/// context for every node, including each recursive child; a ten-node tree therefore means
		/// ten contexts and ten account lookups.
		/// </summary>
		protected CategoryNodeViewModel CATE_DNT_WSCateToCateNodeViewModel( WCContactCategory category )
		{
			// 生成節點 
			
			if (category == null)
			{
				throw new NullReferenceException();
			}

			Guid accountGuid = GetCurrentLoginAccountGuid();

			var node = new CategoryNodeViewModel();
			node.key = category.Guid.ToString();
			node.title = category.Name;
			node.activate = false;
			node.expand = false;
			node.permission = (long)category.Permission;

			Account acct = null ;
			
			using( var db = new WCCDbContext() )
			{
				using( var repoAct = new AccountRepository( db ) )
				{
					acct = repoAct.GetAccountByGuid( accountGuid ) ;
				}

				using ( var repoAccUsualCategoryRepository = new UsualCategoryRepository( db ) )
				{
					node.isExistUsualCategory = repoAccUsualCategoryRepository.IsExistByCategoryGuid( accountGuid, category.Guid ) ;
				}

				using ( var repoAccFavoriteCategoryRepository = new FavoriteCategoryV11Repository( db ) )
				{
					node.isExistFavoriteCategory = repoAccFavoriteCategoryRepository.IsExistByCategoryGuid( accountGuid, category.Guid ) ;
					// select mirrors the favorite flag, so favorite categories appear checked in
					// the client tree.
					node.select = node.isExistFavoriteCategory;
				}
			}

			if ( acct != null )
			{
				if ( acct.MyRootCategoryGuid != null )
				{
					if ( category.Guid.Equals( acct.MyRootCategoryGuid.Value ) )
					{
						node.activate = true;
						node.isMyRoot = true;
					}
				}
			}

			// The count check only skips an empty loop; the foreach alone would give the same
			// result.
			if (category.Children.Count() > 0)
			{
				// 轉換子類別節點 

				foreach ( WCContactCategory child in category.Children )
				{
					node.children.Add(CATE_DNT_WSCateToCateNodeViewModel( child ) );
				}
			}

			// 回傳

			return node;
		}

		private void QueryCategory( WCCDbContext db, Guid accountGuid, Guid categoryGuid, CategoryNodeViewModel destObj ) 
		{
			// With no context, the node's flags are left untouched instead of being set to false.
			if ( db == null )
				return ;

			// Both checks are existence queries for the pair of account and category, so they
			// return true or false without loading any rows.
			destObj.isExistUsualCategory = db.UsualCategorySet.Any( 
				obj => obj.AccountGuid.Equals(accountGuid) && obj.CategoryGuid.Equals(categoryGuid) );

			destObj.isExistFavoriteCategory = db.FavoriteCategoryV11Set.Any(
				obj => obj.AccountGuid.Equals(accountGuid) && obj.CategoryGuid.Equals(categoryGuid) );

			destObj.select = destObj.isExistFavoriteCategory;
		}

		private IQueryable<ContactCategory> GetOneLayerCatesOfAccount( string strParentCateGuid, WCCPermissionType perm, 
					out IQueryable<ContactCategory> qryDesiredCates, bool bConsiderFavorite )
		{
			// Resolves the caller first, so an anonymous request throws 401 before the category
			// lookup.
			var acctGuid = GetCurrentLoginAccountGuid() ;
			var parentCate = _repoCate.GetByGuidString( strParentCateGuid ) ;

			// 如果是admin, 就傳回所有
			// 同收藏夾的邏輯一致。在收藏夾 admin 可以選所有類別

			if ( _repoAcct.IsAdmin( acctGuid ) && ! bConsiderFavorite )
			{
				qryDesiredCates = _repoCate.GetAll().Where( obj => obj.IsDeleted == false ) ;
				return _repoCate.GetChildren( parentCate != null ? parentCate : _repoCate.GetRoot() ) ;
			}

			// Others are limited to non-deleted categories where they hold the requested
			// permission; with bConsiderFavorite this set is narrowed to their favorite
			// categories, and the admin shortcut is skipped even for admins.
			qryDesiredCates = _repoPerm.GetCategoriesOfAccountByPermission( acctGuid, perm ).Where( obj => obj.IsDeleted == false );

			//對於 Client 來說，看不到「不能看的公司」算是無法讀取的一種。 
			if( bConsiderFavorite )
			{
				var qryAllFavCates = _repoFav.GetAll( acctGuid ).Select( obj => obj.Category );
				qryDesiredCates = qryDesiredCates.Where( obj => qryAllFavCates.Contains( obj ) );
			}

			var qryNextLayerCate = new List<ContactCategory>().AsQueryable() ;

			if ( parentCate != null )
			{
				// Direct children are found through nested-set bounds. With a parent at left 2,
				// right 9, depth 1, a category at left 3, right 4, depth 2 qualifies, while one at
				// depth 3 inside the same bounds does not.
				qryNextLayerCate = qryDesiredCates.Where( obj => obj.db_tree_depth == parentCate.db_tree_depth + 1 &&
							obj.db_tree_left > parentCate.db_tree_left && obj.db_tree_right < parentCate.db_tree_right ) ;
				
				return qryNextLayerCate ;
			}

			// new rule : no NPO layer 
			var qryHasPermCates = qryDesiredCates ;
			// Without a parent, the first layer is every permitted category whose direct parent
			// (depth one less, bounds enclosing it) is not permitted. For permitted {A depth 1, B
			// depth 2 under A}, only A is returned; for {A depth 1, C depth 3 under A}, both come
			// back, since C's direct parent is not in the set.
			qryNextLayerCate = qryHasPermCates.Where( t => !qryHasPermCates.Any(
				r => t.db_tree_left > r.db_tree_left && t.db_tree_right < r.db_tree_right && r.db_tree_depth == t.db_tree_depth - 1 )) ;
			
			return qryNextLayerCate ;
		}		

		private List<ContactCategory> GetCatesOnSpecifiedPath( IQueryable<ContactCategory> qryFirstLayerCate, 
			ContactCategory cateTarget, IQueryable<ContactCategory> qryValidCateSet )
		{
			// Materialized once so the loop's Contains checks compare in memory, not through
			// repeated queries.
			var lstFirstLayeCate = qryFirstLayerCate.ToList() ;
			var retLst = new List<ContactCategory>() ;
			ContactCategory parentCate ;

			// Walks upward from the target until it reaches a first-layer category; at each step
			// it adds all permitted children of the current node's parent. For first layer {A} and
			// target C under B under A, the result is [permitted children of B, permitted children
			// of A, A]. The walk relies on the target lying under the first layer.
			for ( var cateTmp = cateTarget ; ! lstFirstLayeCate.Contains( cateTmp ) ; cateTmp = parentCate )
			{
				parentCate = _repoCate.GetParent( cateTmp ) ;
				var qryNodes = _repoCate.GetChildren( parentCate ).Where( obj => qryValidCateSet.Contains( obj ) ) ;
				retLst.InsertRange( retLst.Count, qryNodes ) ;
			}
		
			// The first layer is added last; the flat list is nested into a tree later by
			// CATE_DNT_CategoryTreeToViewModel.
			retLst.InsertRange( retLst.Count, lstFirstLayeCate ) ;
			return retLst ;
		}

  	    [HttpPost]
		public ActionResult FAV_DNT__GetOneLayerCates( string strParentCateGuid, WCCPermissionType perm )
		{
			// isFavorite limits the layer to the caller's favorite categories, for admins too.
			bool isFavorite = true;

			return CATE_DNT__GetOneLayerOfAccount( strParentCateGuid, perm, isFavorite ) ;
		}

		[HttpPost]
		public ActionResult FAV_DNT__GetOneLayerWithSpecifiedChild( string strParentCateGuid, WCCPermissionType perm, string strChildCateGuid )
		{
			// The same path expansion as the public version, with the permission given by the
			// caller and favorites applied.
			bool isFavorite = true;
			
			return CATE_DNT__GetOneLayerOfAccountWithSpecifiedChild( strParentCateGuid, perm, strChildCateGuid, isFavorite ) ;
		}

        [HttpPost]
		public ActionResult FAV_DNT__GetTreeUnderSpecifiedFavoriteCategory( string strCateGuid = null )
		{
			Guid cateGuid;

			// A missing or unparseable id returns the caller's whole favorite tree.
			if ( Guid.TryParse( strCateGuid, out cateGuid ) )
			{
				return Json( FAV_DNT_GetTreeUnderSpecifiedFavCate( cateGuid ) );
			}
			else
			{
				return Json( FAV_DNT_GetTreeUnderSpecifiedFavCate() );
			}
		}

		protected List<CategoryNodeViewModel> FAV_DNT_GetTreeUnderSpecifiedFavCate( Guid? categoryGuid = null) 
		{
			Guid accountGuid = GetCurrentLoginAccountGuid();

			var lstVMNodes = new List<CategoryNodeViewModel>();
			
			FavoriteCategoryV11Repository favCateRepo;
			List<WCContactCategory> lstWCCate = null ;
			RetCode retCode = RetCode.ERROR;
			
			using ( var db = new WCCDbContext() ) 
			{ 
				// The favorite repository is disposed before the shared context is used again
				// below; only the tree and RetCode survive the inner using.
				using ( favCateRepo = new FavoriteCategoryV11Repository( db ) )
				{
					if ( categoryGuid == null )
					{
						retCode = favCateRepo.GetAccountFavoriteCategoryTree( accountGuid, out lstWCCate ) ;
					}
					else
					{
						retCode = favCateRepo.GetAccountFavoriteCategoryTreeByCategoryGuid( accountGuid, categoryGuid.Value, out lstWCCate ) ;
					}
				}

				// Failure and a null tree both return null; a missing account gives an empty list.
				if ( retCode != RetCode.SUCCESS )
				{
					return null;
				}

				if ( lstWCCate == null )
				{
					return null;
				}

				var repoAcct = new AccountRepository( db ) ;
				var myAcct = repoAcct.GetAccountByGuid( accountGuid ) ;

				// The closure captures db, so the flag queries run only while this using block is
				// open.
				var myAction = new Action<Guid,CategoryNodeViewModel>( ( guid, dest) => {
					this.QueryCategory( db, accountGuid, guid, dest ) ;
				} ) ;

				if ( myAcct != null )
				{
					foreach ( var item in lstWCCate )
					{
						lstVMNodes.Add( CATE_DNT_WSCateToCateNodeViewModel( accountGuid, item, myAcct.MyRootCategoryGuid, myAction ) ) ;
					}
				}
            }

			return lstVMNodes;
		}

		//查詢該聯絡人是否存在
        protected RetCode GetContactExistStatus( string cid )
        {
            // new Guid throws on a malformed or null id instead of reporting a RetCode.
            Guid ctGuid = new Guid( cid );

            RetCode result = RetCode.SUCCESS;

            using ( WCCDbContext db = new WCCDbContext() )
            {
                using ( ContactRepository repoCt = new ContactRepository( db ) )
                {
                    // The repository's RetCode is passed through unchanged, including the codes
                    // that other methods here treat as a missing contact.
                    result = repoCt.IsContactDeleted( ctGuid );
                }
            }

            return result;
       }

		//解析查詢條件
		protected static WCContactQueryCondition ParseQueryCondition( string search )
		{
			WCContactQueryCondition condition = new WCContactQueryCondition();
			var queryFields = new List<WCContactQueryField>();

			// A null search leaves QueryFields as the new condition set it; an empty string still
			// creates a free-text field with an empty value.
			if(search != null)
			{
				queryFields.Add( new WCContactQueryField(){FieldType = WCContactQueryFieldType.FreeText, Value	= search} );
				condition.QueryFields = queryFields;
            }

            return condition;
        }

		//GetContactSummaryList
		protected void GetContactSummaryList( Guid accountGuid, Guid categoryGuid, WCCategoryPathType categoryPathType, int rows, int page, string search, string sidx, string sord, out List<WCContactSummary> cntSummaryList, out WCContactSummaryPageInfo pageInfo )
		{
			using ( WCCDbContext db = new WCCDbContext() )
			{
				using ( ContactListRepository repo = new ContactListRepository( db ) )
				{
					// pageInfo is created before the query and handed to the repository along with
					// the parsed order and search.
					pageInfo = new WCContactSummaryPageInfo() { Page = page, PerPage = rows };
					// An unknown sidx makes ParseOrderInfo throw before any query runs.
					WCContactSummaryOrder orderInfo = ParseOrderInfo( sidx, sord );
					WCContactQueryCondition queryCondition = ParseQueryCondition( search );

					// No date range or index filter is applied; both are passed as null.
					WCContactSummaryDateRange dateRange = null;
					WCContactIndexInfo indexInfo = null;
					IList<WCContactSummary> cntSummaryListTemp = repo.GetByCategoryGuid( accountGuid, categoryGuid, dateRange, queryCondition, orderInfo, pageInfo, indexInfo );

					// A null result from the repository becomes an empty list, so
					// FillContactPathPermissionInfo always receives a list.
					cntSummaryList = new List<WCContactSummary>();
					if(cntSummaryListTemp != null)
					{
						//轉換為List<WCContactSummary>型態
						cntSummaryList = cntSummaryListTemp.ToList();
					}

					repo.FillContactPathPermissionInfo( accountGuid, categoryPathType, cntSummaryList );
				}
			}
		}
		
		protected WorldCardCloud.ViewModels.ContactViewModel GetContactDetail( string cid , int srcPageVal )
		{
			Guid ctGuid = new Guid();

            // Authenticates first, so an anonymous request fails with 401 before the id is
            // checked.
            Guid requesterAcctGuid = GetCurrentLoginAccountGuid();

			using( WCCDbContext db = new WCCDbContext() )
			{			
				bool isPermissionSet = false;
                bool canEdit = false;
				WorldCardCloud.ViewModels.ContactViewModel cntViewModel = null;

				if ( ! Guid.TryParse( cid, out ctGuid ) )
				{
                    throw ( new ArgumentException() );
				}

				WCCPermissionType cntPerm;

				using ( PermissionRepository repoPerm = new PermissionRepository( db ) )
				{
					cntPerm = repoPerm.GetAccountPermissionByContact( requesterAcctGuid, ctGuid );

					// READ is required to view; EDIT on the same permission value only controls
					// whether the view model is writable.
					isPermissionSet = cntPerm.HasFlag( WCCPermissionType.READ );
					canEdit = cntPerm.HasFlag( WCCPermissionType.EDIT );
				}

				if ( !isPermissionSet )
				{
                    throw new ArgumentException( WCResources.Resource.IDS_Error_CardReadPermDeny_Msg );
				}

				using ( ContactRepository repoCt = new ContactRepository(db) )
				{
					RetCode e;
                    WCContact contact = repoCt.GetByGuid( ctGuid );

                    if (contact == null)
                    {
                        throw new ArgumentException();
                    }
                    else
                    {
                        e = repoCt.IsContactDeleted(contact.Guid);
                        // Both "not found" and ERR_CONTACT_EXIST are reported as a missing card
                        // through WCDataNotFoundException.
                        if (RetCode.ErrorDataNotFound == e || (RetCode.ERR_CONTACT_EXIST == e))
                        {
                            throw new WCDataNotFoundException(WCDataNotFoundException.ErrorType.CARD);
                        }

                        cntViewModel = new WorldCardCloud.ViewModels.ContactViewModel(contact.Guid);
						cntViewModel.CustomFieldNameList = CustomFieldHelper.GetCustomFieldNameList().ToList() ;
                        cntViewModel.IsWritable = canEdit;
                        cntViewModel.ToContactViewModel(contact);
                        
						//將地址資訊連同欄位分類中繼資料一併輸出到 WorldCardCloud.ViewModels.ContactAddressField 中
						for (int i = 0; i < cntViewModel.Addresses.Count; i++ )
						{
							ContactAddressField addressField = cntViewModel.Addresses[i] ;
							
							// Metadata
							addressField = AddressHelper.MakeAddressInfo( addressField ) ;
							
							// Format format
							addressField = AddressHelper.GetAddressFormat( addressField );
						}
						
						//將公用類別資料輸出到 ContactCategoryMap 中
                        var ccm = db.ContactCategoryMapSet.SingleOrDefault(obj => obj.ContactGuid.Equals(contact.Guid));

						// A contact without a category mapping gets no public category entry;
						// SingleOrDefault throws if the contact has more than one mapping.
						if ( ccm != null )
						{							
							bool CanEditCategory = false ;
							string strCateFullPath = string.Empty ;
							
							using ( CategoryRepository repoCate = new CategoryRepository( db ) )
							{
								var setCate = new HashSet<Guid>() ;
								setCate.Add( ccm.Category.Guid ) ;
								
								Dictionary<Guid,WCCategoryPathInfo> myDict ;
								
								// Paths for contacts opened from the MyCard page use the favorite
								// tree; every other source page uses the public tree.
								if ( srcPageVal == (int)SourcePage.MyCard )
								{
									repoCate.GetCategoryPathInfo( requesterAcctGuid, setCate, WCCategoryPathType.Favorite, out myDict ) ;
								}
								else
								{
									repoCate.GetCategoryPathInfo( requesterAcctGuid, setCate, WCCategoryPathType.Public, out myDict ) ;
								}
								
								WCCategoryPathInfo catePathInfo ;
								
								if ( myDict.TryGetValue( ccm.Category.Guid, out catePathInfo ) )
								{
									// Leading slashes are stripped, so "/Sales/North" becomes
									// "Sales/North".
									strCateFullPath = catePathInfo.RelativePath.TrimStart("/".ToCharArray() ) ;
									// The category may be moved only with ADMIN permission on its
									// path; without path info it stays not movable and gets an
									// empty name.
									CanEditCategory = catePathInfo.Permission.HasFlag( WCCPermissionType.ADMIN ) ;
								}
								else
								{
									strCateFullPath = string.Empty ;
								}
							}
							
							cntViewModel.PublicCategories.srcPageVal = srcPageVal ;

							cntViewModel.PublicCategories.Categories.Add( new SelectPublicCategoryViewModel()
							{
								Guid = ccm.Category.Guid,
								Name = strCateFullPath,
								IsMovable = CanEditCategory,
								Cascade = strCateFullPath
							});
						}
					
                        return cntViewModel;
                    }
				}
			}
        }

		// 檢查名片存在才顯示
		[HttpPost]
		[WCHandleError]
		[ValidateAntiForgeryToken]
		public JsonResult CheckContactExist( Guid cntGuid )
		{
			var chkRetCode = RetCode.ERROR ;
			
			using ( WCCDbContext db = new WCCDbContext() )
			{
				using ( ContactRepository contactRepo = new ContactRepository(db) )
				{
					chkRetCode = contactRepo.IsContactDeleted( cntGuid ) ;
				}
			}

			// A contact reported as ERR_CONTACT_EXIST makes this throw with the conflict message;
			// every other code returns bValid true.
			if ( RetCode.ERR_CONTACT_EXIST == chkRetCode )
				throw new Exception( WCResources.Resource.IDS_Error_Conflict_Msg ) ;

			return Json( new{ bValid = true } ) ;
		}

		[WCHandleError]
		[HttpPost]
		[ValidateAntiForgeryToken]
		public JsonResult GetCategoryCascade( Guid categoryGuid, bool isFavorite )
		{
			var requesterAcctGuid = GetCurrentLoginAccountGuid();

			string strPath = string.Empty ;
			
			using ( WCCDbContext db = new WCCDbContext() )
			{
				using ( CategoryRepository repoCate = new CategoryRepository( db ) )
				{
					// A category that no longer exists throws the conflict message instead of
					// returning an empty path.
					if ( ! repoCate.IsCategoryExist( categoryGuid ) )
					{
						throw new Exception( WCResources.Resource.IDS_Error_Conflict_Msg ) ; 
					}
					
					var setCate = new HashSet<Guid>() ;
					setCate.Add( categoryGuid ) ;

					Dictionary<Guid,WCCategoryPathInfo> myDict ;
					
					if ( isFavorite )
					{
						repoCate.GetCategoryPathInfo( requesterAcctGuid, setCate, WCCategoryPathType.Favorite, out myDict ) ;
					}
					else
					{
						repoCate.GetCategoryPathInfo( requesterAcctGuid, setCate, WCCategoryPathType.Public, out myDict ) ;
					}

					WCCategoryPathInfo pathInfo ;

					// The path stays empty when the repository returns no entry for the category.
					if ( myDict.TryGetValue( categoryGuid, out pathInfo ) )
					{
						strPath = pathInfo.RelativePath.TrimStart("/".ToCharArray() ) ;
					}
				}
			}
			
			return Json( new{ path = strPath } ) ;			
		}

        private System.Web.Helpers.WebImage GetImage(string imgGuid)
        {
            Guid imgWcgGuid;

			// A bad id or missing image data yields null, and the two callers then write nothing
			// to the response.
			if ( ! Guid.TryParse( imgGuid, out imgWcgGuid ) )			
			{
				return null;
			}
			
			using ( WCCDbContext db = new WCCDbContext() )
			{
				using ( ContactRepository repo = new ContactRepository( db ) )
				{
					byte[] imgData = repo.LoadImageData( imgWcgGuid, WCCContactImageSubType.Original );

					if(imgData == null)
						return null;

					return new System.Web.Helpers.WebImage(imgData);
				}
			}
        }

        public void GetIdPhoto(string imgGuid, string rand)
        {
			var img = GetImage(imgGuid);

			// Scales the original to fit within 128 by 128 with its aspect ratio kept;
			// preventEnlarge is false, so smaller images are scaled up as well.
			if(img != null)
				img.Resize(128, 128, preserveAspectRatio : true, preventEnlarge : false).Write();
        }

        /// <summary>
        /// Landscape and square images are limited by template width, portrait images by template
        /// height, and the other side is scaled by the same ratio without its own cap. For 800x400
        /// with template 400x300, the result is 400x200; for 300x600 it is 150x300; a 500x500
        /// square gives 400x400. Casting to int truncates fractions.
        /// </summary>
        private System.Drawing.Size MakeImgSize(System.Web.Helpers.WebImage myImage, double templateWidth, double templateHeight)
        {
            //依原圖決定，圖片比例，初設定為原圖比例
            double imgSrcWidth = myImage.Width;
            double imgSrcHeight = myImage.Height;

            //依原圖比例和模板高度決定圖的比例.
            if ((myImage.Width > myImage.Height) || (myImage.Width == myImage.Height))
            {
                //原圖左右稍大或一樣大，做等比縮小
                if (myImage.Width > templateWidth)
                {
                    imgSrcWidth = templateWidth;
                    imgSrcHeight = myImage.Height * (imgSrcWidth / myImage.Width);
                }
            }
            else
            {
                //原圖上下稍大，做等比縮小 
                if (myImage.Height > templateHeight)
                {
                    imgSrcHeight = templateHeight;
                    imgSrcWidth = myImage.Width * (imgSrcHeight / myImage.Height);
                }
            }

            System.Drawing.Size imgSize = new System.Drawing.Size((int)imgSrcWidth, (int)imgSrcHeight);
            return imgSize;
        }

        public void GetBizCard(string imgGuid, string rand)
        {
			var img = GetImage(imgGuid);

			// Writes the stored original at full size, unlike GetIdPhoto.
			if(img != null)
				img.Write();
        }

		//舊的方法名稱：GetLocalUncommittedEventList、GetServerUncommittedEventList
		//共用修改後的方法名稱GetUncommittedEventList，在parameter 裡面的 eventToken 可以決定要取本機還是伺服器的資料
		protected List<ContactEventFieldViewModel> GetUncommittedEventList( Guid contactGuid, Guid eventToken, List<Guid> eventGuidList, int? count = null)
		{
			List<ContactEventFieldViewModel> cntEventList = null;

			//parameter 設定為 null 表示沒有有效的 guid 相關資訊
			if (eventGuidList == null)
			{
				return new List<ContactEventFieldViewModel>();
			}

			//將 List<Event guid> 轉換為 List<ContactEventFieldViewModel>型態
			if( eventGuidList != null && eventGuidList.Any() )
			{
				using ( var db = new WCCDbContext() )
				{
					using ( var repoCt = new ContactRepository( db ) )
					{
						cntEventList = new List<ContactEventFieldViewModel>() ;

						foreach( Guid evtGuid in eventGuidList )
						{
							// Events that cannot be refreshed come back null and are dropped, so
							// the result can be shorter than the id list.
							var wcEvtField = repoCt.EventAction_GetRefreshedEvent( eventToken, evtGuid ) ;
							
							if ( wcEvtField != null )
							{
								var cntEventField = new ContactEventFieldViewModel( wcEvtField );
								cntEventField.ContactGuid = contactGuid;
								cntEventList.Add( cntEventField );
							}
						}

						// Sorted newest first; count, when given, keeps only that many after
						// sorting, e.g. count 3 of 5 events keeps the three most recently
						// modified.
						if( count == null )
						{
							// Sort by modifiedTime desc
							cntEventList = cntEventList.OrderByDescending( e => e.ModifiedTimeUTC ).ToList<ContactEventFieldViewModel>();
						}
						else
						{
							cntEventList = cntEventList.OrderByDescending( e => e.ModifiedTimeUTC ).Take( count.Value ).ToList<ContactEventFieldViewModel>();
						}

						return cntEventList;
					}
				}
			}
			else
			{
				return new List<ContactEventFieldViewModel>();
			}
		}
		
		protected List<ContactEventFieldViewModel> GetContactEventList( Guid contactGuid, int? count = null )
		{
			//呼叫 GetEventFields()  for all events by a single contact
			using ( var db = new WCCDbContext() )
			{
				using ( var repoCt = new ContactRepository( db ) )
				{
					var ctEvtLst = repoCt.GetEventFields( contactGuid, false );					// 不傳 edited event 

					// A null event list becomes an empty list.
					if ( ctEvtLst == null )
						return new List<ContactEventFieldViewModel>();

					// Sorting and the optional Take are applied to the sequence before conversion,
					// so the cap keeps the newest events.
					if ( count == null )
					{
						// Sort by modifiedTime desc
						ctEvtLst = ctEvtLst.OrderByDescending( e => e.ModifiedTimeUTC );
					}
					else
					{
						ctEvtLst = ctEvtLst.OrderByDescending( e => e.ModifiedTimeUTC ).Take( count.Value );
					}

					//run loop to add the data into cntEventList (ContactEventField objects)
					var cntEventList = new List<ContactEventFieldViewModel>();

					foreach ( WCEventField ctEvt in ctEvtLst )
					{
						ContactEventFieldViewModel cntEventField = new ContactEventFieldViewModel( ctEvt );
						cntEventField.ContactGuid = contactGuid;

						cntEventList.Add( cntEventField );
					}

					return cntEventList;
				}
			}
		}

		[HttpGet]
		public ActionResult DownloadEventFile( Guid eventGuid, Guid fileGuid, string fileType )
		{
			var requesterAcctGuid = GetCurrentLoginAccountGuid() ;

			using ( var db = new WCCDbContext() )
			{ 
				using ( var repoCt = new ContactRepository( db ) )
				{
					var ctEvt = repoCt.GetEventField( eventGuid, false ) ;					// 不篩檢剛編輯的 event  
					string from_path = string.Empty ;
					string filename = string.Empty ;
					string mimeType = "application/unknown" ;
					
					if ( ctEvt == null )
						throw new NullReferenceException() ;
	
					// fileType chooses between event images and attachments; for any other value
					// from_path stays empty and opening the stream below throws.
					if ( fileType.Equals( "image" ) )
					{
						var img = ctEvt.Images.SingleOrDefault( e => e.Guid == fileGuid ) ;
						
						if ( img == null )
							throw new NullReferenceException() ;

						from_path = img.ImageFilePath ;
						// The image is opened only to detect JPEG or PNG and set the MIME type and
						// a random file name; other formats keep "application/unknown" and an
						// empty name.
						var downloadImg = Image.FromFile( from_path );

						if ( downloadImg != null )
						{		
							if ( downloadImg.RawFormat.Equals(ImageFormat.Jpeg) )
							{
								mimeType = "image/jpeg" ;
								filename = Guid.NewGuid().ToString() + ".jpg";
							}	
							else if ( downloadImg.RawFormat.Equals( ImageFormat.Png ) )
							{
								mimeType = "image/png" ;
								filename = Guid.NewGuid().ToString() + ".png";
							}

							//圖片的 dispose 
							downloadImg.Dispose();
						}
					}
					else if ( fileType.Equals( "attach" ) )
					{
						var attach = ctEvt.Attachments.SingleOrDefault( e => e.Guid == fileGuid ) ;

						if ( attach == null )
							throw new NullReferenceException() ;

						from_path = attach.AttachedFilePath ;
						// Attachments keep their original file name, and the MIME type stays
						// "application/unknown".
						filename = attach.OriginFilename ;
					}

					// slightly better : lock file for while the stream exists to prevent modification 
					var fileData = new FileStream( from_path, FileMode.Open, FileAccess.Read, FileShare.Read ) ;
					return File( fileData, mimeType, filename ) ;
				}
			}
		}

		//關於網站
		[HttpGet]
		public RedirectResult UserManual()
		{
			var currentCulture = Thread.CurrentThread.CurrentCulture.Name;
			currentCulture = WorldCardCloud.Helpers.CultureHelper.GetImplementedCulture( currentCulture );

			// The manual variant depends on whether the principal is an admin; User is not
			// null-checked here.
			var acctType = User.IsAdmin == true ? "Admin" : "User";
			string uri = string.Empty;

			// Cultures without their own manual fall back to the English one.
			switch (currentCulture)
			{
				case "zh-TW":
					uri = string.Format("http://manual.vendor.example/manual/WorldCard_Enterprise/Web/{0}/WCE_{1}_{2}.pdf", "v180", acctType, "CHT");
					break;
				case "zh-CN":
					uri = string.Format("http://manual.vendor.example/manual/WorldCard_Enterprise/Web/{0}/WCE_{1}_{2}.pdf", "v180", acctType, "CHS");
					break;
				case "en-US":
					uri = string.Format("http://manual.vendor.example/manual/WorldCard_Enterprise/Web/{0}/WCE_{1}_{2}.pdf", "v180", acctType, "ENG");
					break;
				case "ja-JP":
					uri = string.Format("http://manual.vendor.example/manual/WorldCard_Enterprise/Web/{0}/WCE_{1}_{2}.pdf", "v180", acctType, "JAP");
					break;
				default:
					uri = string.Format("http://manual.vendor.example/manual/WorldCard_Enterprise/Web/{0}/WCE_{1}_{2}.pdf", "v180", acctType, "ENG");
					break;
			}

			return Redirect(uri);
		}

		[HttpGet]
		public RedirectResult OnlineHelp()
		{
			var currentCulture = Thread.CurrentThread.CurrentCulture.Name;
			currentCulture = WorldCardCloud.Helpers.CultureHelper.GetImplementedCulture( currentCulture );

			// Starts from the zh-TW page; the default branch below replaces it for unmatched
			// cultures.
			string uri = "http://www.vendor-tw.example/online-help.asp?=m18";

			switch (currentCulture)
			{
				case "zh-TW":
					uri = "http://www.vendor-tw.example/online-help.asp?=m18";
					break;
				case "zh-CN":
					uri = "http://www.vendor-cn.example/online-help.asp";
					break;
				case "en-US":
					uri = "http://www.vendor.example/techinical-support.asp";
					break;
				case "ja-JP":
					uri = "http://www.vendor.example/techinical-support.asp";
					break;
				default:
					uri = "http://www.vendor.example/techinical-support.asp";
					break;
			}

			return Redirect( uri );
		}

		/// <summary>
		/// Event-handler signature for post-action events: logs through the event's own context and
		/// records the current user's name and Guid, so it needs a logged-in CustomPrincipal.
		/// </summary>
		protected void HandlePostAction( object sender, PostActionEventArgs args )
		{
			var repoSysLog = new SystemLogRepository( args.DbContext ) ;
			repoSysLog.Log_PostActionEvent( User.AccountName, User.AccountGuid, args ) ;
		}
	}
}
