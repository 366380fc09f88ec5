using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.SessionState;
using bwp.integration.culture;
using DGL.MCT.TMS;
using iTextSharp.text;
using iTextSharp.text.pdf;
using dorsafen;
using dorsafen.bll;
using dorsafen.dal;
using dorsafen.sup;

namespace RequestHandling
{
    public sealed class RequestHandlerPdf : IHttpHandler, IRequiresSessionState
    {

        public bool IsReusable
        {
            get
            {
                return true;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            // Same start call as the other request handlers.
            WebCoordinator.StartWebRequest(1);

            Cultures CurrentLanguage;
            string cm = string.Empty;
            // Unlike SetLanguage in RequestHandlerBase, this neither reads nor updates the session
            // language.
            if (context.Request.QueryString["lng"] == "az")
            {
                CurrentLanguage = Cultures.Azeri;
            }
 
            else if (context.Request.QueryString["lng"] == "ru")
            {
                CurrentLanguage = Cultures.Russian;
            }
            else
            {
                CurrentLanguage = Cultures.English;
            }
            // cm stays empty when absent, which selects the route branch below.
            if (context.Request.QueryString["cm"] != null)
            {
                cm = context.Request.QueryString["cm"];
            }

            MemoryStream mem = new MemoryStream();
            // Page size is given in PDF points, 1/72 inch each.
            Document doc = new Document(new Rectangle(860f, 1217f));
            PdfWriter writer = PdfWriter.GetInstance(doc, mem);

            doc.Open();

            //absolute virtual path..
            var VirtPath = context.Request.Url.GetLeftPart(UriPartial.Path);
            // Keeps the URL up to and including the last slash, so it ends in "/" before
            // "mapspic.do" is added.
            VirtPath = VirtPath.Substring(0, VirtPath.LastIndexOf("/") + 1);
            // Identity-H is the Unicode horizontal encoding, so Cyrillic and Azerbaijani letters
            // render from the configured font file; size 13 is used for all text.
            Font helevaticalBold = FontFactory.GetFont(Support.config.ssToolSettings.pdfFontPath, "Identity-H", 13);
            Image logo = null;

            if (CurrentLanguage == Cultures.Azeri)
            {
                // MapPath resolves relative to the handler's virtual directory.
                logo = Image.GetInstance(context.Server.MapPath("../img/map_base/logo_pdf_az.png"));
            }
            else if (CurrentLanguage == Cultures.English)
            {
                logo = Image.GetInstance(context.Server.MapPath("../img/map_base/logo_pdf_en.png"));
            }
            else if (CurrentLanguage == Cultures.Russian)
            {
                logo = Image.GetInstance(context.Server.MapPath("../img/map_base/logo_pdf_ru.png"));
            }
            logo.SpacingAfter = 10;
            doc.Add(logo);

            if (cm == "rprtpr")
            {
                int id = -1;
                try
                {
                    // A missing or non-numeric id returns before the document is closed or
                    // anything is written.
                    id = int.Parse(context.Request.QueryString["id"]);
                }
                catch (Exception ex)
                {
                    return;
                }

                var rp = new Extra.CProblemReport();

                if (rp.GetByID(id))
                {

                    Image rplogo;
                    if (CurrentLanguage == Cultures.Azeri)
                    {                        
                        // ToString uses the current culture, so Replace turns a decimal comma into
                        // a dot for the URL, e.g. 40,4 becomes 40.4; GetInstance then downloads a
                        // 600x300 picture at scale 12 from this same server.
                        rplogo = Image.GetInstance(VirtPath + "mapspic.do?cm=getpic&lng=az&cx=" + rp.X.ToString().Replace(",", ".") + "&cy=" + rp.Y.ToString().Replace(",", ".") + "&cs=12&w=600&h=300&dr=img.jpg");
                    }
                    else if (CurrentLanguage == Cultures.Russian)
                    {
                        rplogo = Image.GetInstance(VirtPath + "mapspic.do?cm=getpic&lng=ru&cx=" + rp.X.ToString().Replace(",", ".") + "&cy=" + rp.Y.ToString().Replace(",", ".") + "&cs=12&w=600&h=300&dr=img.jpg");
                    }
                    else
                    {
                        rplogo = Image.GetInstance(VirtPath + "mapspic.do?cm=getpic&lng=en&cx=" + rp.X.ToString().Replace(",", ".") + "&cy=" + rp.Y.ToString().Replace(",", ".") + "&cs=12&w=600&h=300&dr=img.jpg");
                    }
                    rplogo.SpacingAfter = 10;
                    doc.Add(rplogo);

                    // Unlike the URL, these coordinates keep the current culture's number format.
                    doc.Add(new Paragraph("(" + rp.X + ", " + rp.Y + ")", helevaticalBold));
                    doc.Add(new Paragraph(rp.Message, helevaticalBold));
                    doc.Add(new Paragraph("IP: " + rp.IP, helevaticalBold));
                    doc.Add(new Paragraph(rp.Date, helevaticalBold));
                }
                else
                {
                    return;
                }
            }            
            else if (cm == string.Empty)
            {
                bool starFromDestination = true;
                // With no "routetype" in session, the table starts from the destination; "f" or
                // "s" keep that, "w" turns it off, and any other value aborts with an empty
                // response.
                if (context.Session["routetype"] != null)
                {

                    if (context.Session["routetype"].ToString() == "f" || context.Session["routetype"].ToString() == "s")
                    {
                        starFromDestination = true;
                    }
                    else if (context.Session["routetype"].ToString() == "w")
                    {
                        starFromDestination = false;
                    }
                    else
                    {
                        return;
                    }
                }

                // The route branch depends on GraphicalMarkers stored in session; without it the
                // request returns before writing.
                GraphicalMarkers grafMarkers = context.Session["GraphicalMarkers"] as GraphicalMarkers;
                if (grafMarkers == null)
                {
                    return;
                }
                // Flag points in drawing order: start, each intermediate, finish.
                List<PointI32> list = new List<PointI32>();
                list.Add(grafMarkers.StartFlag);
                for (int i = 0; i < grafMarkers.IntermFlags.Count; i++)
                {
                    list.Add(grafMarkers.IntermFlags[i]);
                }
                list.Add(grafMarkers.FinishFlag);

                PointI32[] arrayOfPoints = grafMarkers.route_2_PointArray();
                bool useRoadMap = false;
                try
                {
                    // A missing value converts to false; a value that cannot convert throws, is
                    // caught, and leaves false.
                    useRoadMap = Convert.ToBoolean(context.Session["mapMode3D"]);
                }
                catch { }
                MapBuilderMapSPic mb = new MapBuilderMapSPic();
                // The flag path prefix is the same one to which the table adds a letter and ".png"
                // for each step's icon.
                byte[] picStrem = mb.GetRouteImgMap(arrayOfPoints, list.ToArray(), useRoadMap, CurrentLanguage, context.Server.MapPath("../img/map_icno/flag"));


                Image logo2 = Image.GetInstance(picStrem);
                doc.Add(logo2);

                RouteReportDescription rrplain = grafMarkers.routeDoc_2_PDF(CurrentLanguage, starFromDestination);
                doc.Add(new Paragraph(rrplain.TotalDistance, helevaticalBold));
                doc.Add(new Paragraph(rrplain.TotalDuration, helevaticalBold));

                // Three columns with relative widths 4:3:93, for step number, flag icon and text.
                PdfPTable rpTable = new PdfPTable(new float[] { 4, 3, 93 });
                rpTable.WidthPercentage = 100f;
                rpTable.SpacingBefore = 10;
                // One cell object is reconfigured and added again for every cell, so each property
                // must be set before each AddCell.
                PdfPCell rpCell = new PdfPCell();
                rpCell.Border = PdfPCell.NO_BORDER;
                rpCell.BorderColorBottom = new BaseColor(155, 155, 155);
                rpCell.BorderColorTop = new BaseColor(155, 155, 155);
                rpCell.PaddingBottom = 10;

                for (int i = 0; i < rrplain.Nodes.Count; i++)
                {
                    // Alternating rows: even rows are white with zero border widths, odd rows are
                    // light grey with 1-point top and bottom widths.
                    if (i % 2 == 0)
                    {
                        rpCell.BackgroundColor = BaseColor.White;
                        rpCell.BorderWidthBottom = 0;
                        rpCell.BorderWidthTop = 0;
                    }
                    else
                    {
                        rpCell.BackgroundColor = new BaseColor(235, 235, 235);
                        rpCell.BorderWidthBottom = 1;
                        rpCell.BorderWidthTop = 1;
                    }
                    rpCell.Phrase = new Phrase(rrplain.Nodes[i].Number.ToString("000"), helevaticalBold);
                    // Reset each row because a row without a flag leaves Colspan at 2.
                    rpCell.Colspan = 1;
                    rpTable.AddCell(rpCell);
                    // Each row fills all three columns: number, flag and text as 1+1+1, or number
                    // and a text cell spanning two columns as 1+2.
                    if (rrplain.Nodes[i].Letter != 0)
                    {
                        Image flag = Image.GetInstance(context.Server.MapPath("../img/map_icno/flag" + rrplain.Nodes[i].Letter.ToString() + ".png"));
                        rpCell.Image = flag;
                        rpCell.PaddingBottom = 0;
                        rpTable.AddCell(rpCell);
                    }
                    else
                    {
                        rpCell.Colspan = 2;
                    }
                    rpCell.Phrase = new Phrase(rrplain.Nodes[i].Text, helevaticalBold);
                    // Restores the padding that was cleared for the flag cell.
                    rpCell.PaddingBottom = 10;
                    rpTable.AddCell(rpCell);
                }
                doc.Add(rpTable);
            }
            Paragraph signature = new Paragraph();
            signature.Font = helevaticalBold;
            // 1 is iTextSharp's centre alignment.
            signature.Alignment = 1;
            signature.SpacingBefore = 30;
            if (CurrentLanguage == Cultures.Azeri)
            {
                signature.Add(new Chunk("Copyright © 2010 CityMaps.example - Northwind Xəritə Agentliyi", helevaticalBold));
            }
            else if (CurrentLanguage == Cultures.English)
            {
                signature.Add(new Chunk("Copyright © 2010 CityMaps.example - Northwind Map Agency", helevaticalBold));
            }
            else if (CurrentLanguage == Cultures.Russian)
            {
                signature.Add(new Chunk("Copyright © 2010 CityMaps.example - Картографическое агентство Northwind", helevaticalBold));
            }
            doc.Add(signature);
            // Finishes writing the PDF into mem; the bytes are read only after this.
            doc.Close();

            context.Response.ContentType = "application/pdf";
            // "attachment" makes the browser download the file as file.pdf instead of showing it
            // inline.
            context.Response.AddHeader("content-disposition", "attachment;filename=file.pdf");
            context.Response.Buffer = true;
            // Discards anything buffered earlier so the body holds only the PDF bytes.
            context.Response.Clear();
            byte[] pdfBytes = mem.ToArray();
            context.Response.OutputStream.Write(pdfBytes, 0, pdfBytes.Length);
            context.Response.OutputStream.Flush();
        }


    }
}
