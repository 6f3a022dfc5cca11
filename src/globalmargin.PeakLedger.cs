/*
 * Loads one firm's ledger document rows for a financial year from Oracle into tblPeakLedger,
 * pairing each row with its matching number-series record. PeakLedger first records connection and
 * process-bitness problems in gcErrormessage. It then builds one SQL statement in two layers: an
 * inner subquery selects documents valued on or before the transaction date, and the outer query
 * left-joins lookup tables, inner-joins FINNUMSERIES and sorts the rows. The rows are filled
 * through an OracleDataAdapter that is also stored on the shared ldclasslibrary object. Each
 * qualifying row's NUMSERIES text is then rebuilt from its ledger and serial ranges, decoded
 * through TranslateText when the criteria index is 1, and the four raw range columns are dropped.
 * On success gcErrormessage is cleared; on a general exception it holds the error text, the error
 * is logged and the shared connection is closed.
 */
using System;
using System.Data;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;

namespace globalmarginreporting
{
public partial class globalmargin : BLL.BllDisposable
	{
		/// <summary>
		/// Nothing is returned: results go to tblPeakLedger and status to
		/// loLdcommon.gcErrormessage. tdTransactiondate is the inclusive cutoff on
		/// finadfiz.valuedate, tnDatasessionid is only passed to TranslateText, and
		/// tnExcludeSebimtf equal to 1 adds the finschemeschemecat join.
		/// </summary>
		public void PeakLedger(ldclasslibrary loLdcommon, DateTime tdTransactiondate, int tnDatasessionid, int tnExcludeSebimtf)
		{
			// A closed connection only sets the message and execution continues; the fill below
			// opens its own connection from the stored credentials rather than using gcConn.
			if (loLdcommon.gcConn.State != ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = "Connection closed.";
			}
			// On a 64-bit OS a 32-bit process sets the message and closes gcConn, but the method
			// still runs the query, and a successful load later overwrites the message with an
			// empty string.
			if(Environment.Is64BitOperatingSystem == true)
            {
				if (Environment.Is64BitProcess == false)
                {
					loLdcommon.gcErrormessage = "This application cannot run from a 32bit process";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
				}
            }
			
			// Declared outside the try so the general catch can log the statement text; it is
			// still empty if the failure happens before the query is built.
			string lcQuery = string.Empty;
			try
			{
				DataTable loDt = new DataTable();


				// The chosen column is used only in the ORDER BY clause, between postdate and
				// slno.
				string lcfinancialsort = "";
				// Trim means surrounding spaces in gcFinancialsorting do not affect the match
				// below.
				string lccurr = loLdcommon.gcFinancialsorting.Trim();
                if(lccurr == "731129")
                {
					lcfinancialsort = "finadoss.wipsort";
                }
				else
                {
					lcfinancialsort = "finadoc.postsort";
				}

                // Most outer columns use nvl to prefer the finadoc or finadfiz value and fall back
                // to finadoss or another lookup. finentity is one display string built from the
                // firm name or firm number, the financial year or document date, and the
                // encryption key number and descriptions.
                lcQuery = "select concat(nvl(firm.firmname,finadoc.firmnumber),concat(' ',concat(nvl(finadoc.finayear,finadoc.documentdate),'  ', '(', finencryptkey.encryptkeyno||'-'||nvl(finencryptkey.keydesc,finencryptkey.description), '  ',  nvl(finencrypt.enc1desc,finencrypt.description1), ')'))) finentity,"; 
                    lcQuery +="nvl(finadoss.ALPHASORT,finadoc.alphasort) ALPHASORT,nvl(finadoss.portfolioalphasort,finadoc.portfolioalphasort) portfolioalphasort,nvl(fincontrol.controlname,finadoss.controltext) CONTROL, nvl(fincontrol.controldescription, finadoss.CONTROLDESC) CONTROLDESCRIPTION,";
                    lcQuery +="nvl(finadoc.createdby,finadoss.createdby) CREATEDBY,finadoc.modifiedby MODIFIEDBY,nvl(finadfiz.contact,finadoss.contact) CONTACT,nvl(finadfiz.credperiod,finadoss.credperiod) CREDPERIOD,";
					lcQuery += "finblcls.multilineheadlinescatg as finblctg,";
                    lcQuery +="nvl(finadoc.currencyrate,finadoss.currencyrate) CURRENCYRATE,nvl(finbl.undfinblcode,nvl(finadoss.DOCCLASS,finadoss.PROFITORLOSS)) DOCCLASS,finadoc.month_id month_id,"; 
                    lcQuery +="nvl(finadoc.YEAR_ID,finadoss.YEARID),edpbank.BANKTYPE,nvl(finbl.basisname,corpbsclass.basisname) CORPBSCLASS,nvl(finbl.BASISDESCRIPTION,corpbsclass.BASISDESCRIPTION) CORPBSCLSDESC,nvl(finbl.SUBCLASSCODE,finblu.SUBCLASSCODE) SUBCLASSCODE,";
                    lcQuery +="nvl(finadoc.DOCUMENT,finadoss.ONUM) doctype,fincurr.currency as basecurr,nvl(edpbankgl.accountcode,nvl(finadoc.bankinglsgl,finadoss.bankinglsgl)) BANKINGLINESGL,finadoc.tolocalrate TOLOCALRATE,";
                    lcQuery +="nvl(finadoc.entityp,finadoss.entityp) ENTITYP,nvl(finadfiz.writeroff,finadoss.writeroff) WRITEROFF,nvl(finadoc.documentvalue,finadoss.documentvalue) DOCUMENTVALUE,FINBLCLASS.BASISNAME BASISNAME,"; 
                    lcQuery +="coa.shortname SHORTNAME,fincur.ISOSYM ISOSYM,coa.long_name ACCTNAME,nvl(ldbankacct.bankname, coa.bankname) BANKNAME,finadoc.documentdate as documentdate,finadoc.ENTITYTYPE ENTITYTYPE,"; 
                    lcQuery +="finadoc.entitytypename as entitytypename,finadoss.period_id,finadoss.period_id as year_id2,finadoss.month_id as month_id2,finlegal.legalname,num.period_id period_id3,num.month_id month_id3,num.ID_NO,num.opt,num.fincriteriaindex,num.FROMLEDGER,num.TOLEDGER,num.FSLNO,num.TSLNO,num.NUMSERIES,";
                    // finadoc.* adds every column of the subquery aliased finadoc after the named
                    // columns.
                    lcQuery +="finadoc.* from ";
                    // The subquery joins finadoc rows to finadfiz on firm, scheme, asset and
                    // entity. It adds finscheme, fincustomregis and a second finscheme
                    // (finscheme1, matched on statementline) as Oracle (+) outer joins, so a
                    // missing scheme or registration row leaves those columns null.
                    lcQuery +="(SELECT finadoc.auto_asset_id,finadoc.schname,finadoc.firmgroup,finadoc.firmnumber,finadoc.entitycode,finadoc.schemeid,finadoc.pmsschemeid,finadoc.casefirmid,finadoc.ale_id,finadoc.legalname,finadoc.alphasort,  ";
					lcQuery +="	fincustomregis.portfolioalphasort,finadoc.CONTRTYPE,finadoc.ENTITYP,finadoc.custodianentity,finadoc.createdby,finadoc.modifiedby,finadoc.POSTDATE,  finadoc.STATUS,finadoc.YEAR_ID,finadoc.MONTH_ID,finadoc.document,finadoc.fylearsuffixcode,";
                    lcQuery +="finadoc.DOCUMENTDATE,finadoc.ENTITYTYPE,finadoc.ENTITYTYPENAME,finadoc.CLIENTAC_ID,finadoc.LSCLIENTAC_ID,finadoc.AS_ID_NO,"; 
                    lcQuery +="finadoc.CREDITDEBIT,finadoc.TOLOCALRATE,finadoc.DMODE,finadoc.COST_CENTER,finadoc.LEDGER_NO,finadoc.PERIOD_ID,finadoc.LOCATION,COMPANY,SEGMENT,COMPONENT,PRODUCT,FUTURE,"; 
                    lcQuery +="finadoc.DOCUMENTVALUE,displayid,displayname,finadoc.BANKINGLSGL,finadoc.CURRENCYRATE,finadoc.createddate, ";
					lcQuery += "fincustomregis.controlid as controlid,  ";
                    lcQuery +="finadfiz.CONTACT as CONTACT,finadfiz.CREDPERIOD,nvl(finadfiz.VALTYPE,'') as VALTYPE,";
					lcQuery += "finadfiz.purchasevaluetype,";
					lcQuery += "finadfiz.multilineheadlinesid as finblID,"; 
					lcQuery += "finadfiz.multilineheadlines as multilineheadlines,";
					lcQuery += "finadfiz.multilineheadlinescatg as multilineheadlinescatg,"; 
					lcQuery += "finadfiz.multilineheadlinesID as multilineheadlinesID,";  
                    // ROWNUM is aliased finadocId, numbering rows as the subquery produces them;
                    // the outer filter later requires this column to be non-null.
                    lcQuery +="finadfiz.WRITEROFF,finadfiz.valuedate,finadoc.remarks,ROWNUM finadocId, finadoc.year_id as finayear";
                    lcQuery +=",finadoc.bookingtype,";
					lcQuery += "finscheme.arn_no,finscheme.regn_no, finscheme.schemename,finscheme1.SCHNAME as arn_no1,fincustomregis.pannumber as pan";
                    lcQuery +=",finadoc.productname,finadoc.productcode, finadoc.futurename, finadoc.futurecode";
					lcQuery += ",finadoc.paymode, finadoc.dmode,finadoc.chequeno,finadoc.paydate,finadoc.chequedate, finadoc.transno is_cancelled, finscheme.ap_date ";
					lcQuery += ",finadoc.statementline,finadoc.glperiod_id,finadoc.glmonth_id,finadoc.transno, fincontrol.controldescription, fincontrol.controlname,case when finadfiz.contractdate is null then finadoss.contractdate else finadfiz.contractdate end contractdate,finadoc.finlinesgroup";
					lcQuery += ",finscheme.legalentityheader";
					lcQuery += ",finadoc.default_wf, finadoc.transno, finadoc.default_wf ";

					lcQuery +=" FROM fincontrol, finadoc,finadfiz,finscheme,fincustomregis,finscheme finscheme1 where("; 
					lcQuery += "finadoc.controlid=fincontrol.pmscontrolid "; 
					lcQuery += "and ((finadoc.firmnumber = finadfiz.firmnumber or finadoc.firmgroup=finadfiz.firmgroup) "; 
					lcQuery += "and finadoc.schname = finadfiz.schname  "; 
					lcQuery += "and finadoc.asset_autoid = finadfiz.asset_autoid "; 
					lcQuery += "and finadoc.entitycode = finadfiz.entitycode) ";
					lcQuery += "and finscheme.asset_autoid(+)=finadoc.asset_autoid and finscheme.schname(+)=finadoc.schname "; 
					lcQuery += "and finscheme.firmgroup(+)=finadoc.firmgroup and finscheme.firmnumber(+)=finadoc.firmnumber and finscheme.entitycode(+)=finadoc.entitycode ";
					lcQuery += "and fincustomregis.asset_autoid(+)=finadoc.asset_autoid and fincustomregis.firmgroup(+)=finadoc.firmgroup and fincustomregis.firmnumber(+)=finadoc.firmnumber and fincustomregis.schname(+)=finadoc.schname and fincustomregis.entitycode(+)=finadoc.entitycode "; 
					lcQuery += "and ("; 
					lcQuery += "(( "; 
					// trunc compares only the date part, so a valuedate at any time of day on the
					// cutoff day still qualifies; the transaction date is embedded as yyyy-MM-dd
					// text.
					lcQuery += "trunc(finadfiz.valuedate) <= trunc(to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "')) "; 
					lcQuery += " ) ";
					lcQuery += " ) ";
					lcQuery += " AND finscheme1.schname(+)=finadoc.statementline and finscheme1.firmgroup(+)=finadoc.firmgroup and finscheme1.firmnumber(+)=finadoc.firmnumber and finscheme1.entitycode(+)=finadoc.entitycode and finscheme1.asset_autoid(+)=finadoc.asset_autoid ";
					// Documents with status 2 are left out.
					lcQuery += " AND finadoc.status not in (2) ";	
                    // This is the one bound parameter; it is supplied below from gcFirmnumber.
                    lcQuery +=" AND finadoc.firmnumber = :firmnumber ";
                    // The financial year is concatenated as an integer literal, and the closing
                    // parentheses end the where clause and the subquery, which is then aliased
                    // finadoc.
                    lcQuery +=" and finadoc.finayear = " + loLdcommon.gnFinancialyear.ToString() + ")))";
                    lcQuery +=" finadoc "; 
                    
                    // With any value other than 1 this join is not added.
                    if (tnExcludeSebimtf == 1)
					{
                        lcQuery +="LEFT OUTER JOIN finschemeschemecat ";
                        lcQuery +="on finschemeschemecat.firmgroup=finadoc.firmgroup and finschemeschemecat.firmnumber=finadoc.firmnumber and finschemeschemecat.entitycode=finadoc.entitycode and finschemeschemecat.asset_autoid=finadoc.asset_autoid and finschemeschemecat.schname=finadoc.schname "; 
                        lcQuery +="and finschemeschemecat.entitycode=finadoc.entitycode ";
                        // Only scheme category codes SIMTF and SIMTFCC are matched by this join.
                        lcQuery +="and (finschemeschemecat.schemcatcode='SIMTF' or finschemeschemecat.schemcatcode='SIMTFCC') ";
                    }
                    
                    lcQuery +="LEFT OUTER JOIN fincontrol on fincontrol.pmscontrolid = finadoc.controlid ";
                    // Encryption details are limited to accountingid 101 before being joined on
                    // firm, scheme, asset and entity.
                    lcQuery +="LEFT OUTER JOIN (select firmgroup,firmnumber,entitycode,asset_autoid,schname,encrypt_id, encryptkeyno, keydesc,encryptkeyid,codeid,codedesc from firmencryptdetails where accountingid = 101) firmencryptdetails on firmencryptdetails.firmgroup=finadoc.firmgroup and firmencryptdetails.firmnumber=finadoc.firmnumber and firmencryptdetails.schname=finadoc.schname and firmencryptdetails.asset_autoid=finadoc.asset_autoid and firmencryptdetails.entitycode=finadoc.entitycode ";
                    lcQuery +="LEFT OUTER JOIN finadoss ";
                    // finadoss must also share the document's year_id, so the fallback columns in
                    // the outer select come from the document's own year.
                    lcQuery +="on finadoss.schname=finadoc.schname and finadoss.firmgroup=finadoc.firmgroup and finadoss.firmnumber=finadoc.firmnumber and finadoc.asset_autoid=finadoss.asset_autoid ";
                    lcQuery +="and finadoss.entitycode=finadoc.entitycode ";
                    lcQuery +="and (finadoss.year_id= finadoc.year_id) ";
                    lcQuery +="LEFT OUTER JOIN finadfiz ";
                    lcQuery +="on finadoc.firmgroup=finadfiz.firmgroup and finadoc.firmnumber=finadfiz.firmnumber  ";
                    lcQuery +="and finadoc.asset_autoid = finadfiz.asset_autoid and finadoc.schname=finadfiz.schname and finadoc.entitycode=finadfiz.entitycode ";
					lcQuery += "left outer join finencrypt on finadoc.finencryptid=finencrypt.id ";
					lcQuery += "left outer join finencryptkey on finadoc.finencryptkeyid=finencryptkey.id ";
                    lcQuery +="left outer join finbl on finadoss.finblid=finbl.mainbasiscode ";
                    // Only basis heads named LIABILITIES or ASSETS can supply the corpbsclass
                    // columns.
                    lcQuery +="left outer join (select basis.basisname,basis.basiscode,basis.BASISDESCRIPTION from FINBASISHEADS basis where basis.basisname='LIABILITIES' or basis.basisname='ASSETS') corpbsclass on finadoss.corpbsclasscode=corpbsclass.basiscode ";
                    // The bank code is matched against the first six characters of
                    // edpbank.piscode.
                    lcQuery +="left outer join edpbank on finadfiz.edp_bank=substr(edpbank.piscode,1,6) ";
                    lcQuery +="left outer join corplegaldet on finadoc.firmgroup=corplegaldet.firmgroup and finadoc.firmnumber=corplegaldet.firmnumber and finadoc.entitycode=corplegaldet.entitycode ";
                    lcQuery +="left outer join finblu on finadoss.FINBLUID=finblu.subclasscode ";
                    lcQuery +="left outer join edpbankgl on finadoc.financialsourceid= edpbankgl.financialsourceid ";
                    lcQuery +="left outer join ldbankacct on finadoc.entitycode=ldbankacct.entitycode and finadoc.banking=ldbankacct.bankacct_on and finadoc.banking = coa.long_name ";
                    lcQuery +="left outer join fincurr on finadoc.togidentify=fincurr.rvalue  ";
                    lcQuery +="left outer join edpcurry on finadoc.isocurr=edpcurry.indexno  ";
                    lcQuery +="left outer join fincur on edpcurry.currvalue=fincur.rvalue ";
					lcQuery += "left outer join finlegaldetails finlegal on finlegal.firmgroup = finadoc.firmgroup and finlegal.firmnumber=finadoc.firmnumber and finlegal.entitycode=finadoc.entitycode ";
					lcQuery += "left outer join finbloss finblcls on finblcls.basiscode = finlegal.n_ale_id ";
					lcQuery += "left outer join finblclass  " ;
					lcQuery += "on finblcls.multilineheadlinescatg = finblclass.glcategory and finblcls.multilineheadlinescatgdesc = finblclass.glcategorydesc ";

					lcQuery += "left outer join finblcategory on finlegal.markemarketid = finblcategory.markemarketid "; 
                    lcQuery +="LEFT OUTER JOIN peakmainaccount coa on finadoc.peakchart=coa.peakchart and finadoc.peaknumber=coa.peaknumber "; 
                    
                    // A null togidentify is replaced by a fixed literal before matching edpcurrt
                    // rows of rtype 'R'.
                    lcQuery +="left outer join(select * from edpcurrt where rtype='R') rtoloc on nvl(finadoc.togidentify,'VR1000-XXXX') = rtoloc.rvalue ";
                    
                    // As an inner join, this drops any document row with no matching number series
                    // and repeats a row once for each matching series. ledger_no must fall within
                    // fromledger and toledger inclusive, so a range of 100 to 200 accepts ledgers
                    // 100, 150 and 200.
                    lcQuery +="inner JOIN FINNUMSERIES num on  num.Allocationid = finadoc.allocid_d and num.paymentid = finadoc.paymode and fincriteriaindex = finadoc.fincriteriaindex and ((num.fromledger ";
					lcQuery +="<= finadoc.ledger_no) and (num.toledger >= finadoc.ledger_no)) ";
                    lcQuery +="and num.firmgroup = finadoc.firmgroup and num.firmnumber = finadoc.firmnumber and num.entitycode = finadoc.entitycode ";
                    // Series whose allocationId is null never match.
                    lcQuery +="and num.financialsourceid = finadoc.financialsourceid and num.allocationId IS NOT NULL and num.schname = finadoc.schname ";
                    lcQuery +="and num.accountingid = finadoc.accountingid ";
					lcQuery += "left outer join edpcurrf basecurr on basecurr.currvalue = fincurr.basecurr ";
					// 1=1 lets every following condition start with "and".
					lcQuery += "where 1=1 ";

					// Payment mode 6 is excluded in the outer query, after all joins.
					lcQuery += " and finadoc.paymode <> 6 ";
                    // Keeps only rows that came through the finadoc subquery; finadocId is the
                    // ROWNUM assigned inside that subquery.
                    lcQuery +=" and finadoc.finadocId is not null ";
					// Rows are grouped by firm group, firm, entity, asset and scheme. Within a
					// group, conttype 'A' rows come first, then postdate, the chosen financial
					// sort column and slno. currentledger 'C' or 'D' then sorts as 'AC' or 'AD',
					// and any other value falls back to slno.
					lcQuery += " order by finadoc.firmgroup,finadoc.firmnumber,finadoc.entitycode,finadoc.asset_autoid,finadoc.schname,case when finadoc.conttype='A' then 0 else 1 END,finadoc.postdate,"  + lcfinancialsort + ",finadoc.slno,decode(finadoc.currentledger,'C','AC','D','AD',finadoc.slno),finadoc.documentdate,finadoss.periodid,finadoss.basiscode";
                    
					OracleDataAdapter loDataadapter;
					// The adapter opens its own connection from gcSqlsource, gcUserid and
					// gcPassword. It is also stored in moDataadapter, the reference Fill is called
					// through below.
					loDataadapter = loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, "Data Source=" + loLdcommon.gcSqlsource + ";User ID=" + loLdcommon.gcUserid + ";Password=" + loLdcommon.gcPassword + ";");
					try
					{
						// A null gcFirmnumber is sent as DBNull, which matches no rows because SQL
						// equality with null is never true.
						loDataadapter.SelectCommand.Parameters.Add("firmnumber", (object)loLdcommon.gcFirmnumber ?? DBNull.Value);
						loLdcommon.moDataadapter.Fill(loDt);
					}
                    finally
                    {
						// The finally disposes the adapter even when Fill throws; moDataadapter
						// still refers to this disposed object afterwards.
						if(loDataadapter != null)
                        {
							loDataadapter.Dispose();
                        }
                    }

					// These strings are reused across rows, but each branch below assigns all
					// four, so no value carries over from an earlier row.
					string lcFrom = "";
					string lcTo = "";
					string lcSlnoTo = "";
					string lcSlnoFrom = "";

					int i;
					{
						// NUMSERIES is rewritten in place for qualifying rows; rows with opt "O"
						// or criteria index -1 keep the value returned by the query.
						for (i = 0; i <= loDt.Rows.Count - 1; i++)
						{
							if (Convert.ToString(loDt.Rows[i]["opt"]).Trim() != "O")
							{
								if (Convert.ToInt32(loDt.Rows[i]["fincriteriaindex"]) != -1)
								{
									// Index 1 marks the four range values as encrypted, so each is
									// passed through TranslateText with the session id; any other index
									// uses the stored values as they are.
									if (Convert.ToInt32(loDt.Rows[i]["fincriteriaindex"]) == 1)
									{
										// Each stored value is passed with the session id and
										// shared object, and the text TranslateText returns is
										// used as the plain range value.
										lcFrom = TranslateText(loDt.Rows[i]["FROMLEDGER"].ToString(), tnDatasessionid, loLdcommon);
										lcTo = TranslateText(loDt.Rows[i]["TOLEDGER"].ToString(), tnDatasessionid, loLdcommon);
										lcSlnoFrom = TranslateText(loDt.Rows[i]["FSLNO"].ToString(), tnDatasessionid, loLdcommon);
										lcSlnoTo = TranslateText(loDt.Rows[i]["TSLNO"].ToString(), tnDatasessionid, loLdcommon);
									}
									else
									{
										lcFrom = Convert.ToString(loDt.Rows[i]["FROMLEDGER"]);
										lcTo = Convert.ToString(loDt.Rows[i]["TOLEDGER"]);
										lcSlnoFrom = Convert.ToString(loDt.Rows[i]["FSLNO"]);
										lcSlnoTo = Convert.ToString(loDt.Rows[i]["TSLNO"]);
									}
									// Each part is trimmed and followed by a dash, including the
									// last: FROMLEDGER 100, TOLEDGER 200, FSLNO 1 and TSLNO 50
									// give "100-200-1-50-".
									loDt.Rows[i]["NUMSERIES"] = lcFrom.Trim() + "-" + lcTo.Trim() + "-" + lcSlnoFrom.Trim() + "-" + lcSlnoTo.Trim() + "-";
								}
							}
						}
						// AcceptChanges marks the edited rows as unchanged before the columns are
						// removed, so the copy carries no pending modifications.
						loDt.AcceptChanges();
						// These names must match the query's column names, or Remove throws and
						// the whole load falls into the general catch.
						loDt.Columns.Remove("FROMLEDGER");
						loDt.Columns.Remove("TOLEDGER");
						loDt.Columns.Remove("FSLNO");
						loDt.Columns.Remove("TSLNO");

                        // Clearing the message signals success, including over any text set
                        // earlier by the connection or bitness checks.
                        loLdcommon.gcErrormessage = string.Empty;
                        // A copy is stored so the local table can be disposed; tblPeakLedger is
                        // replaced only when every step above has succeeded.
                        tblPeakLedger = loDt.Copy();
						loDt?.Dispose();
						loDt = null;
						lcQuery = null;
					}
				
			}

			catch (System.Threading.ThreadAbortException ex)
			{
				// Aborts are logged with whatever message is already set, but no new error text is
				// written and the connection is not closed.
				loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", "", "");
			}
			catch (System.Data.OperationAbortedException ex)
			{
				loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", "", "");
			}
			catch (Exception ex)
			{
				// lnLine stays 0 when the stack trace carries no line information.
				int lnLine = 0;
				if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @"line \d+"))
				{
					if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"line \d+").Index > 0)
					{
						lnLine = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"line \d+").Value.Substring(5));
					}
				}
				// The stored message combines the exception text, the method name and the parsed
				// line number for the caller to read.
				loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Function Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + "Line No: " + lnLine.ToString();
				// The firm, user and query text are logged under the fixed label "errornumber";
				// lcQuery holds whatever had been assembled before the failure.
				loLdcommon.WriteToErrorLog("errornumber", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcQuery);
				// After any general failure the shared connection is left closed for later
				// callers.
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
			}
		}




	}
}
