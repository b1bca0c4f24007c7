<?xml version="1.0" encoding="utf-8"?>
<!-- Customer receipt: renders the gateway's ReceiptType document (ReceiptData name/value pairs) as an HTML page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/ReceiptType">
    <html>
      <head>
        <title>Receipt <xsl:value-of select="ReceiptID" /></title>
      </head>
      <body>
        <h2>Customer copy</h2>
        <table>
          <xsl:for-each select="ReceiptData/NameValueType">
            <tr>
              <td><xsl:value-of select="Name" /></td>
              <td><xsl:value-of select="Value" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
